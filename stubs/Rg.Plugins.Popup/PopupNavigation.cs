// Stand-in for Rg.Plugins.Popup's PopupNavigation and IPopupNavigation: the popup stack over the
// current page. Pages are shown and removed at once (no animation), on the UI thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public static class PopupNavigation
    {
        static readonly PopupStackNavigation stack = new PopupStackNavigation();

        public static IPopupNavigation Instance => stack;

        /// <summary>The popups on screen, the top one last.</summary>
        public static IReadOnlyList<PopupPage> PopupStack => stack.Pages;

        public static Task RemovePageAsync(PopupPage page, bool animate = true) => stack.RemovePageAsync(page);
    }

    /// <summary>
    /// A pushed popup gets the main page as Parent (so dynamic resources and Navigation reach the
    /// app's pages) and is sent Appearing; a removed one is sent Disappearing and loses its Parent.
    /// </summary>
    class PopupStackNavigation : IPopupNavigation
    {
        readonly List<PopupPage> pages = new List<PopupPage>();

        public IReadOnlyList<PopupPage> Pages => pages.ToArray();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            CheckInitialized();
            return OnMainThread(() =>
            {
                if (pages.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                pages.Add(page);
                page.Parent = Application.Current.MainPage;
                ((IPageController)page).SendAppearing();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            CheckInitialized();
            return OnMainThread(() =>
            {
                if (pages.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                Remove(pages[pages.Count - 1]);
            });
        }

        public Task RemovePageAsync(PopupPage page)
        {
            CheckInitialized();
            return OnMainThread(() =>
            {
                if (!pages.Contains(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                Remove(page);
            });
        }

        void Remove(PopupPage page)
        {
            pages.Remove(page);
            ((IPageController)page).SendDisappearing();
            page.Parent = null;
        }

        static void CheckInitialized()
        {
            if (!Popup.IsInitialized)
                throw new InvalidOperationException("You MUST call Rg.Plugins.Popup.Popup.Init(); prior to using it.");
        }

        static Task OnMainThread(Action action)
        {
            if (!Device.IsInvokeRequired)
            {
                action();
                return Task.CompletedTask;
            }
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }
}
