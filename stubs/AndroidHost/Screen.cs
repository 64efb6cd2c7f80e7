// Stand-in for the Android device and its screen: it starts the app the way Android does (the
// activity the head marks as launcher) and does what a person's finger does on the page on top,
// always on the UI thread, waiting afterwards until the UI is idle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;
using MobileAppExercise;
using MobileAppExercise.Droid;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.SignaturePad;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
    /// <summary>Something the person asked for is not on the screen (or does nothing).</summary>
    public class ScreenException : Exception
    {
        public ScreenException(string message) : base(message)
        {
        }
    }

    /// <summary>The app crashed: an exception escaped to the UI thread (an async void handler).</summary>
    public class AppCrashException : Exception
    {
        public AppCrashException(Exception crash) : base("The app crashed: " + crash.Message, crash)
        {
        }
    }

    public static class Screen
    {
        public const string Help =
            "commands: show | tap <text or name> | type <name or placeholder> <text> | enter <name> | pick <name> <item> | " +
            "select <row> | swipe <row> | hold <row> | back | answer <button> [text] | scan <barcode> | flyout <title> | sign | quit";

        static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(120);
        static VisualElement focused;

        /// <summary>
        /// Starts Android with its data in dataFolder (XDG_DATA_HOME: the app data folder, the
        /// Properties file, the device storage) and its language set to US English (en-US), launches the activity marked MainLauncher, then
        /// writes the settings into Application.Current.Properties and saves them.
        /// </summary>
        public static void Launch(string dataFolder, IDictionary<string, string> settings)
        {
            dataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("en-US");
            Com.Vms.Android.VersatileDex.DexApp.Install();   // the DEX app installed on this device
            var launcher = typeof(MainActivity).Assembly.GetTypes().Single(t =>
                typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Crashes(() => DeviceScreen.Run(() =>
                Android.App.Application.Context.StartActivity(new Intent(Android.App.Application.Context, launcher))));
            Crashes(() => DeviceScreen.Run(async () =>
            {
                foreach (var setting in settings)
                    Application.Current.Properties[setting.Key] = setting.Value;
                await Application.Current.SavePropertiesAsync();
            }));
            WaitIdle();
        }

        /// <summary>Waits until the UI is idle and returns what the screen shows.</summary>
        public static string Show()
        {
            // Work the app starts without awaiting it (a Task, not async void) ends unseen by
            // WaitIdle, so the screen is read until it stays the same for a moment.
            var idle = WaitIdle();
            var text = Crashes(() => DeviceScreen.Run(() => LookNow().Text));
            for (var i = 0; i < 10; i++)
            {
                Thread.Sleep(200);
                idle = WaitIdle();
                var again = Crashes(() => DeviceScreen.Run(() => LookNow().Text));
                if (again == text)
                    break;
                text = again;
            }
            return text + (idle ? "" : "(still busy)" + Environment.NewLine);
        }

        /// <summary>Runs one command line (see Help).</summary>
        public static void Do(string command)
        {
            command = command.Trim();
            var space = command.IndexOf(' ');
            var word = space < 0 ? command : command.Substring(0, space);
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            string head, tail;
            switch (word)
            {
                case "show":
                    return;
                case "tap":
                    Tap(rest);
                    return;
                case "type":
                    (head, tail) = Split(rest, look => look.Spots.Where(IsField), true);
                    Type(head, tail);
                    return;
                case "enter":
                    Enter(rest);
                    return;
                case "pick":
                    (head, tail) = Split(rest, look => look.Spots.Where(IsChoice), false);
                    Pick(head, tail);
                    return;
                case "select":
                    Select(Number(rest));
                    return;
                case "swipe":
                    Swipe(Number(rest));
                    return;
                case "hold":
                    Hold(Number(rest));
                    return;
                case "back":
                    Back();
                    return;
                case "answer":
                    var buttons = DeviceScreen.Alert?.Buttons ?? new string[0];
                    (head, tail) = Split(rest, look => buttons.Select(b => new Spot { Text = b }), true);
                    Answer(head, tail == "" ? null : tail);
                    return;
                case "scan":
                    Scan(rest);
                    return;
                case "flyout":
                    Flyout(rest);
                    return;
                case "sign":
                    Sign();
                    return;
                default:
                    throw new ScreenException(Help);
            }
        }

        /// <summary>Taps a button, toolbar item, switch, radio button or a view that takes a tap.</summary>
        public static void Tap(string target) => OnScreen(look =>
        {
            var spot = Find(look, target, s => !IsField(s) && !IsChoice(s), "to tap");
            switch (spot.Element)
            {
                case ToolbarItem item:
                    if (!item.IsEnabled)
                        throw new ScreenException($"'{target}' is disabled");
                    ((IMenuItemController)item).Activate();
                    return;
                case Button button:
                    Enabled(button, target).SendClicked();
                    return;
                case ImageButton button:
                    Enabled(button, target).SendClicked();
                    return;
                case SfButton button:
                    Enabled(button, target).SendClicked();
                    return;
                case Switch toggle:
                    Enabled(toggle, target).IsToggled = !toggle.IsToggled;
                    return;
                case CheckBox box:
                    Enabled(box, target).IsChecked = !box.IsChecked;
                    return;
                case RadioButton radio:
                    Enabled(radio, target).IsChecked = true;
                    return;
                case SfRadioButton radio:
                    radio.SendClicked();
                    return;
            }
            // A label, frame or image: the nearest view outwards that takes a tap, else its list row.
            for (var element = spot.Element; element != null && !(element is Page); element = element.Parent)
            {
                if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    return;
                }
                if (spot.Row != null && element == spot.Row.View)
                    break;
            }
            if (spot.Row == null)
                throw new ScreenException($"'{target}' takes no tap");
            TapRow(spot.Row);
        });

        /// <summary>Types text into an entry, editor or search bar (found by x:Name or placeholder).</summary>
        public static void Type(string field, string text) => OnScreen(look =>
        {
            var view = (VisualElement)Find(look, field, IsField, "to type in").Element;
            Enabled(view, field);
            if (focused != null && focused != view)
                focused.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            focused = view;
            view.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            ((InputView)view).Text = text;
        });

        /// <summary>Presses the keyboard's enter key in an entry, editor or search bar.</summary>
        public static void Enter(string field) => OnScreen(look =>
        {
            switch (Find(look, field, IsField, "to press enter in").Element)
            {
                case Entry entry:
                    entry.SendCompleted();
                    break;
                case Editor editor:
                    editor.SendCompleted();
                    break;
                case SearchBar bar:
                    ((ISearchBarController)bar).OnSearchButtonPressed();
                    break;
            }
        });

        /// <summary>Picks the item with this text in a Picker, SfComboBox, SfSegmentedControl or SfTabView, or the date (yyyy-MM-dd) in a DatePicker.</summary>
        public static void Pick(string choice, string item) => OnScreen(look =>
        {
            var view = Find(look, choice, IsChoice, "to pick from").Element;
            if (view is DatePicker date)
            {
                date.Date = DateTime.Parse(item, System.Globalization.CultureInfo.InvariantCulture);
                return;
            }
            List<string> items;
            switch (view)
            {
                case Picker picker:
                    items = picker.Items.ToList();
                    break;
                case SfComboBox combo:
                    items = combo.Items.Select(combo.GetDisplayText).ToList();
                    break;
                case SfSegmentedControl segments:
                    items = Look.Texts(segments.ItemsSource);
                    break;
                default:
                    items = ((SfTabView)view).Items.Select(t => t.Title).ToList();
                    break;
            }
            var index = items.IndexOf(item);
            if (index < 0)
                index = items.FindIndex(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                throw new ScreenException($"'{choice}' has no item '{item}'. It has: {string.Join(" | ", items)}");
            switch (view)
            {
                case Picker picker:
                    picker.SelectedIndex = index;
                    break;
                case SfComboBox combo:
                    combo.SelectedIndex = index;
                    break;
                case SfSegmentedControl segments:
                    segments.SelectedIndex = index;
                    break;
                case SfTabView tabs:
                    tabs.SelectedIndex = index;
                    break;
            }
        });

        /// <summary>Taps the row with this number (as printed) of a list on screen.</summary>
        public static void Select(int number) => OnScreen(look => TapRow(FindRow(look, number)));

        /// <summary>Swipes the row: its SwipeView's item, else the list's own swipe.</summary>
        public static void Swipe(int number) => OnScreen(look =>
        {
            var row = FindRow(look, number);
            var swipe = new[] { row.View }.Concat(Descendants(row.View)).OfType<SwipeView>().FirstOrDefault(v => v.IsVisible);
            var item = swipe?.RightItems.Concat(swipe.LeftItems).OfType<SwipeItem>().FirstOrDefault(i => i.IsVisible);
            if (item != null)
                item.OnInvoked();
            else if (row.List is SfListView list && list.AllowSwiping)
                list.SwipeItem(row.Item);
            else if (row.List is SfDataGrid grid && grid.AllowSwiping)
                grid.SwipeRow(row.Index);
            else
                throw new ScreenException($"Row {number} does not swipe");
        });

        /// <summary>A long press on the row.</summary>
        public static void Hold(int number) => OnScreen(look =>
        {
            var row = FindRow(look, number);
            if (!(row.List is SfListView list))
                throw new ScreenException($"Row {number} takes no long press");
            list.HoldItem(row.Item);
        });

        /// <summary>The back key: the top popup, else the modal page, else the main page (NavigationPage, Shell).</summary>
        public static void Back() => OnScreen(look =>
        {
            var popups = PopupNavigation.PopupStack;
            var app = Application.Current;
            var modals = app.MainPage.Navigation.ModalStack;
            if (popups.Count > 0)
            {
                if (!popups.Last().SendBackButtonPressed())
                    PopupNavigation.RemovePageAsync(popups.Last());
            }
            else if (modals.Count > 0)
            {
                if (!modals.Last().SendBackButtonPressed())
                    app.MainPage.Navigation.PopModalAsync();
            }
            else if (!app.MainPage.SendBackButtonPressed())
            {
                throw new ScreenException("Nothing to go back to (on a phone, back would now leave the app)");
            }
        });

        /// <summary>Answers the pending alert, action sheet or prompt (text: what the prompt's field holds).</summary>
        public static void Answer(string button, string text = null)
        {
            var alert = DeviceScreen.Alert ?? throw new ScreenException("No alert on screen");
            var match = alert.Buttons.FirstOrDefault(b => b == button) ??
                alert.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase)) ??
                throw new ScreenException($"The alert has no button '{button}'. It has: {string.Join(", ", alert.Buttons)}");
            OnScreen(look => alert.Answer(match, text), true);
        }

        /// <summary>A scan: the broadcast the scanner (DataWedge) sends, which Scanner_Android receives.</summary>
        public static void Scan(string barcode) => OnScreen(look =>
        {
            var intent = new Intent(Scanner_Android.ScanAction);
            intent.PutExtra(Scanner_Android.DataExtra, barcode);
            Android.App.Application.Context.SendBroadcast(intent);
        }, true);

        /// <summary>Opens the Shell flyout and taps the item with this title or route.</summary>
        public static void Flyout(string title) => OnScreen(look =>
        {
            var shell = Application.Current.MainPage as Shell ?? throw new ScreenException("No flyout on screen");
            var items = Look.FlyoutItems(shell).ToList();
            var item = items.FirstOrDefault(i => Look.FlyoutTitle(i) == title || Routing.GetRoute(i) == title) ??
                items.FirstOrDefault(i => string.Equals(Look.FlyoutTitle(i), title, StringComparison.OrdinalIgnoreCase)) ??
                throw new ScreenException($"The flyout has no '{title}'. It has: {string.Join(" | ", items.Select(Look.FlyoutTitle))}");
            ((IShellController)shell).OnFlyoutItemSelected(item);
        });

        /// <summary>Draws one stroke on the signature pad on screen.</summary>
        public static void Sign() => OnScreen(look =>
        {
            var stroke = new[] { new Point(10, 60), new Point(40, 20), new Point(70, 60), new Point(100, 20), new Point(130, 60) };
            switch (look.Spots.Select(s => s.Element).FirstOrDefault(e => e is SignaturePad || e is SfSignaturePad))
            {
                case SignaturePad pad:
                    pad.AddStroke(stroke);
                    break;
                case SfSignaturePad pad:
                    pad.AddStroke(stroke);
                    break;
                default:
                    throw new ScreenException("No signature pad on screen");
            }
        });

        static Look LookNow()
        {
            return new Look(DeviceScreen.TopPage, DeviceScreen.Alert);
        }

        /// <summary>
        /// Runs the finger's action on the UI thread with a fresh look at the screen, then waits for
        /// the UI to be idle. An open alert takes every touch but its own answer (scans still come).
        /// What the action throws (the app's handlers included) is rethrown as is; what escapes to
        /// the UI thread on its own is a crash.
        /// </summary>
        static void OnScreen(Action<Look> action, bool underAlert = false)
        {
            Exception error = null;
            Crashes(() => DeviceScreen.Run(() =>
            {
                try
                {
                    var look = LookNow();
                    if (DeviceScreen.Alert != null && !underAlert)
                        throw new ScreenException("An alert is open: answer it first");
                    action(look);
                }
                catch (Exception e)
                {
                    error = e;
                }
            }));
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            WaitIdle();
        }

        static bool WaitIdle() => Crashes(() => DeviceScreen.WaitIdle(IdleTimeout));

        static T Crashes<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                throw new AppCrashException(e);
            }
        }

        static void Crashes(Action action) => Crashes(() =>
        {
            action();
            return true;
        });

        static Spot Find(Look look, string key, Func<Spot, bool> kind, string what)
        {
            // A view reached by its label's text comes before the label itself.
            var spots = look.Spots.Where(kind).OrderBy(s => s.Caption == null).ToList();
            return spots.FirstOrDefault(s => s.Matches(key, StringComparison.Ordinal)) ??
                spots.FirstOrDefault(s => s.Matches(key, StringComparison.OrdinalIgnoreCase)) ??
                throw new ScreenException($"Nothing named '{key}' {what} on screen");
        }

        static Row FindRow(Look look, int number) =>
            look.Rows.FirstOrDefault(r => r.Number == number) ?? throw new ScreenException($"No row {number} on screen ({look.Rows.Count} rows)");

        static void TapRow(Row row)
        {
            switch (row.List)
            {
                case SfListView list:
                    list.TapItem(row.Item);
                    return;
                case ListView list:
                    list.NotifyRowTapped(row.Index, row.Cell);
                    return;
                case SfDataGrid grid:
                    grid.TapRow(row.Index);
                    return;
            }
            // A BindableLayout row: its first view that takes a tap.
            var view = new[] { row.View }.Concat(Descendants(row.View)).OfType<View>()
                .FirstOrDefault(v => v.IsVisible && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ??
                throw new ScreenException($"Row {row.Number} takes no tap");
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(view);
        }

        static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        static T Enabled<T>(T view, string target) where T : VisualElement =>
            view.IsEnabled ? view : throw new ScreenException($"'{target}' is disabled");

        static bool IsField(Spot spot) => spot.Element is InputView;

        static bool IsChoice(Spot spot) =>
            spot.Element is Picker || spot.Element is SfComboBox || spot.Element is SfSegmentedControl || spot.Element is SfTabView || spot.Element is DatePicker;

        /// <summary>
        /// Splits "target words rest" where the target may hold spaces: the longest leading words that
        /// reach something on screen, else the first word.
        /// </summary>
        static (string, string) Split(string text, Func<Look, IEnumerable<Spot>> targets, bool restMayBeEmpty)
        {
            var words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var spots = Crashes(() => DeviceScreen.Run(() => targets(LookNow()).ToList()));
            for (var n = restMayBeEmpty ? words.Length : words.Length - 1; n > 1; n--)
            {
                var head = string.Join(" ", words.Take(n));
                if (spots.Any(s => s.Matches(head, StringComparison.OrdinalIgnoreCase)))
                    return (head, string.Join(" ", words.Skip(n)));
            }
            return (words.FirstOrDefault() ?? "", string.Join(" ", words.Skip(1)));
        }

        static int Number(string text) =>
            int.TryParse(text, out var number) ? number : throw new ScreenException("A row number, please: " + text);
    }
}
