// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that shows a
// Xamarin.Forms Application. LoadApplication shows Application.MainPage (and each page that
// replaces it), sends Appearing/Disappearing as the Android renderers do when MainPage changes and
// when a NavigationPage pushes or pops, and passes the activity's life cycle on to the
// Application (OnStart, OnSleep, OnResume). All of it runs on the UI thread.
using System.Linq;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started;
        bool paused;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            DeviceScreen.Run(() =>
            {
                Page shown = null;
                application.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName != nameof(Application.MainPage))
                        return;
                    if (shown != null)
                        ((IPageController)shown).SendDisappearing();
                    shown = application.MainPage;
                    Show(shown);
                };
                application.DescendantAdded += (sender, e) => Track(e.Element as NavigationPage);
                foreach (var navigation in application.Descendants().OfType<NavigationPage>())
                    Track(navigation);
                shown = application.MainPage;
                Show(shown);
            });
        }

        static void Show(Page page)
        {
            if (page == null)
                return;
            DeviceScreen.MarkShown(page);
            if (page is Shell shell)
                Track(shell);
            ((IPageController)page).SendAppearing();
        }

        /// <summary>
        /// A Shell's pages are made by its renderer when their item is shown: the current content is
        /// made before the Shell appears and after each navigation, and the page left behind
        /// disappears.
        /// </summary>
        static void Track(Shell shell)
        {
            ShowContent(shell, false);
            shell.Navigating += (sender, e) =>
            {
                if (shell.CurrentPage != null)
                    ((IPageController)shell.CurrentPage).SendDisappearing();
            };
            shell.Navigated += (sender, e) => ShowContent(shell, true);
            // Shell raises Navigated only once the new item's page has appeared, so a page not
            // made yet is made and shown as its item becomes current.
            shell.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Shell.CurrentItem))
                    ShowContent(shell, true);
            };
        }

        static void ShowContent(Shell shell, bool appear)
        {
            var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (content != null)
                ((IShellContentController)content).GetOrCreateContent();
            if (appear && shell.CurrentPage != null)
            {
                DeviceScreen.MarkShown(shell.CurrentPage);
                ((IPageController)shell.CurrentPage).SendAppearing();
            }
        }

        /// <summary>Appearing and Disappearing for the pages a NavigationPage pushes and pops.</summary>
        static void Track(NavigationPage navigation)
        {
            if (navigation == null)
                return;
            navigation.Pushed += (sender, e) =>
            {
                var stack = navigation.Navigation.NavigationStack;
                if (stack.Count > 1)
                    ((IPageController)stack[stack.Count - 2]).SendDisappearing();
                if (IsShown(navigation))
                    Show(e.Page);
            };
            navigation.Popped += (sender, e) =>
            {
                ((IPageController)e.Page).SendDisappearing();
                if (IsShown(navigation))
                    Show(navigation.CurrentPage);
            };
            navigation.PoppedToRoot += (sender, e) =>
            {
                if (e is PoppedToRootEventArgs popped)
                    foreach (var page in popped.PoppedPages)
                        ((IPageController)page).SendDisappearing();
                if (IsShown(navigation))
                    Show(navigation.CurrentPage);
            };
        }

        /// <summary>A NavigationPage is on screen when it is (inside) the main page or a modal page.</summary>
        static bool IsShown(NavigationPage navigation)
        {
            Element element = navigation;
            while (element != null && !(element is Application))
                element = element.Parent;
            return element != null;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application != null && !started)
            {
                started = true;
                DeviceScreen.Run(() => application.SendStart());
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (application != null && !paused)
            {
                paused = true;
                DeviceScreen.Run(() => application.SendSleep());
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (application != null && paused)
            {
                paused = false;
                DeviceScreen.Run(() => application.SendResume());
            }
        }
    }
}
