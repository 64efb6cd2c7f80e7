// Stand-in for the Android screen that Xamarin.Forms.Platform.Android draws on: pages are marked
// as shown on a platform (so their alerts are delivered), modal pages get a stack, and the device
// host and tests get calls to run code on the UI thread, find the page on top and answer the
// alert on screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class DeviceScreen
    {
        static readonly object subscriber = new object();
        static readonly List<PendingAlert> alerts = new List<PendingAlert>();
        static bool listening;

        /// <summary>Runs the action on the UI thread and returns when it has run.</summary>
        public static void Run(Action action) => Run(() =>
        {
            action();
            return true;
        });

        /// <summary>Runs the function on the UI thread and returns its result.</summary>
        public static T Run<T>(Func<T> func)
        {
            var result = Invoke(func);
            ThrowIfFailed(null);
            return result;
        }

        /// <summary>Starts the async function on the UI thread and waits until its task completes.</summary>
        public static void Run(Func<Task> func) => Run(async () =>
        {
            await func();
            return true;
        });

        /// <summary>Starts the async function on the UI thread and waits for its result.</summary>
        public static T Run<T>(Func<Task<T>> func)
        {
            if (UiThread.Main.IsCurrent)
                throw new InvalidOperationException("Waiting for a task on the UI thread would block the thread the task needs.");
            var task = Invoke(func);
            Exception error = null;
            try
            {
                task.Wait();
            }
            catch (AggregateException e)
            {
                error = e.InnerException;
            }
            ThrowIfFailed(error);
            return task.Result;
        }

        static T Invoke<T>(Func<T> func)
        {
            var result = default(T);
            Exception error = null;
            if (UiThread.Main.IsCurrent)
                result = func();
            else
                UiThread.Main.Send(_ =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                }, null);
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>
        /// Waits until the UI thread has no queued work and no async void method (an event handler,
        /// an OnAppearing override) is still running, or until such a method waits for an answer to
        /// an alert. Returns false if the timeout passes first.
        /// </summary>
        public static bool WaitIdle(TimeSpan timeout)
        {
            var idle = UiThread.Main.WaitIdle(timeout, () => Alert != null);
            ThrowIfFailed(null);
            return idle;
        }

        /// <summary>
        /// The page the user sees: the top popup, else the top modal page, else the main page's
        /// current page (through NavigationPage, Shell, TabbedPage and FlyoutPage's Detail).
        /// </summary>
        public static Page TopPage => Run(() =>
        {
            var popups = PopupNavigation.PopupStack;
            if (popups.Count > 0)
                return popups[popups.Count - 1];
            var app = Application.Current;
            if (app == null)
                return null;
            var modals = app.NavigationProxy.ModalStack;
            return Shown(modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage);
        });

        /// <summary>The alert, action sheet or prompt on top of the screen, or null.</summary>
        public static PendingAlert Alert
        {
            get
            {
                lock (alerts)
                    return alerts.LastOrDefault();
            }
        }

        internal static void Listen()
        {
            if (listening)
                return;
            listening = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
                Show(new PendingAlert(page, args.Title, args.Message, new[] { args.Accept, args.Cancel }, false, null, button =>
                    args.SetResult(button == args.Accept), null)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) =>
                Show(new PendingAlert(page, args.Title, null, new[] { args.Destruction }.Concat(args.Buttons).Concat(new[] { args.Cancel }), false, null,
                    button => args.SetResult(button), null)));
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, args) =>
                Show(new PendingAlert(page, args.Title, args.Message, new[] { args.Accept, args.Cancel }, true, args.InitialValue,
                    null, (button, text) => args.SetResult(button == args.Accept ? text : null))));
        }

        /// <summary>Called for each new Application: its pages are marked as shown and it gets a modal stack.</summary>
        internal static void Attach(Application app)
        {
            if (app == null)
                return;
            // A new app starts on an empty screen: what the last one showed is gone.
            lock (alerts)
                alerts.Clear();
            foreach (var popup in PopupNavigation.PopupStack.Reverse())
                PopupNavigation.RemovePageAsync(popup, false);
            UiThread.Main.ForgetOperations();
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    MarkShown(app.MainPage);
            };
            app.DescendantAdded += (sender, e) => MarkShown(e.Element);
            app.PageAppearing += (sender, page) => MarkShown(page);
            app.NavigationProxy.Inner = new ModalNavigation(app);
        }

        /// <summary>
        /// A page on a platform has IsPlatformEnabled set; Page then sends its alerts through
        /// MessagingCenter (and sends those it held back).
        /// </summary>
        internal static void MarkShown(Element element)
        {
            if (element == null || element is View)
                return;
            if (element is Page page)
                page.IsPlatformEnabled = true;
            foreach (var child in element.LogicalChildren)
                MarkShown(child);
            // A ShellSection lists its ShellContents as Items, not as logical children.
            if (element is ShellSection section)
                foreach (var content in section.Items)
                    MarkShown(content);
        }

        internal static void Remove(PendingAlert alert)
        {
            lock (alerts)
                alerts.Remove(alert);
        }

        static void Show(PendingAlert alert)
        {
            lock (alerts)
                alerts.Add(alert);
        }

        static Page Shown(Page page)
        {
            switch (page)
            {
                case FlyoutPage flyout:
                    return Shown(flyout.Detail);
                case IPageContainer<Page> container when container.CurrentPage != null:
                    return Shown(container.CurrentPage);
                default:
                    return page;
            }
        }

        static void ThrowIfFailed(Exception error)
        {
            error = error ?? UiThread.Main.TakeCrash();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    /// <summary>
    /// An alert (DisplayAlert), action sheet (DisplayActionSheet) or prompt (DisplayPromptAsync)
    /// waiting for the user. Buttons lists what the dialog offers; Answer taps one of them.
    /// </summary>
    public sealed class PendingAlert
    {
        readonly Action<string> answer;
        readonly Action<string, string> answerPrompt;

        internal PendingAlert(Page page, string title, string message, IEnumerable<string> buttons, bool takesText, string initialText,
            Action<string> answer, Action<string, string> answerPrompt)
        {
            Page = page;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToArray();
            TakesText = takesText;
            InitialText = initialText;
            this.answer = answer;
            this.answerPrompt = answerPrompt;
        }

        /// <summary>The page that asked.</summary>
        public Page Page { get; }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        /// <summary>True for a prompt, which has a text field.</summary>
        public bool TakesText { get; }

        /// <summary>The text a prompt's field starts with.</summary>
        public string InitialText { get; }

        /// <summary>
        /// Taps the button with this text, on the UI thread. For a prompt, text is what the field
        /// holds (its initial text when null).
        /// </summary>
        public void Answer(string button, string text = null)
        {
            if (!Buttons.Contains(button))
                throw new ArgumentException($"The dialog has no button '{button}'. It has: {string.Join(", ", Buttons)}", nameof(button));
            DeviceScreen.Run(() =>
            {
                DeviceScreen.Remove(this);
                if (TakesText)
                    answerPrompt(button, text ?? InitialText ?? "");
                else
                    answer(button);
            });
        }
    }

    /// <summary>
    /// The modal stack of one Application, as the Android platform keeps it: pushing sends
    /// Disappearing to the page below and Appearing to the new page, popping the reverse.
    /// Non-modal navigation belongs to a NavigationPage, as on Android.
    /// </summary>
    sealed class ModalNavigation : INavigation
    {
        readonly Application app;
        readonly List<Page> modals = new List<Page>();

        public ModalNavigation(Application app)
        {
            this.app = app;
        }

        public IReadOnlyList<Page> ModalStack => modals.ToArray();

        public IReadOnlyList<Page> NavigationStack => new Page[0];

        Page Current => modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

        public Task PushModalAsync(Page modal, bool animated)
        {
            if (Current != null)
                ((IPageController)Current).SendDisappearing();
            modals.Add(modal);
            DeviceScreen.MarkShown(modal);
            ((IPageController)modal).SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            if (modals.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because there is no modal page.");
            var modal = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            ((IPageController)modal).SendDisappearing();
            if (Current != null)
                ((IPageController)Current).SendAppearing();
            return Task.FromResult(modal);
        }

        public void InsertPageBefore(Page page, Page before) => throw NotGlobal(nameof(InsertPageBefore));

        public Task<Page> PopAsync() => throw NotGlobal(nameof(PopAsync));

        public Task<Page> PopAsync(bool animated) => throw NotGlobal(nameof(PopAsync));

        public Task PopToRootAsync() => throw NotGlobal(nameof(PopToRootAsync));

        public Task PopToRootAsync(bool animated) => throw NotGlobal(nameof(PopToRootAsync));

        public Task PushAsync(Page page) => throw NotGlobal(nameof(PushAsync));

        public Task PushAsync(Page page, bool animated) => throw NotGlobal(nameof(PushAsync));

        public void RemovePage(Page page) => throw NotGlobal(nameof(RemovePage));

        static Exception NotGlobal(string method) =>
            new InvalidOperationException(method + " is not supported globally on Android, please use a NavigationPage.");
    }
}
