// Stand-in for the Android device's screen as a person reads it: one look at the page on top,
// taken on the UI thread. It holds the printed lines, the numbered list rows and the views a
// finger can reach (by text, x:Name, placeholder or title; a view in list row N also as N.<x:Name or StyleId>;
// a view with none of these by the text of the label just before it, as a person reads the screen).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MobileAppExercise;
using Rg.Plugins.Popup.Pages;
using Syncfusion.ListView.XForms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.SignaturePad;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    /// <summary>A row of a list on screen, numbered across the whole screen from 1.</summary>
    sealed class Row
    {
        public int Number;
        public Element List;
        public object Item;
        public int Index;
        public Element View;
        public Cell Cell;
        public readonly List<string> Parts = new List<string>();
    }

    /// <summary>A view on screen with the words that reach it.</summary>
    sealed class Spot
    {
        public Element Element;
        public string Name;
        public string Text;
        public string Hint;
        public string Caption;
        public Row Row;

        public bool Matches(string key, StringComparison comparison) =>
            !string.IsNullOrEmpty(key) && (string.Equals(Name, key, comparison) || string.Equals(Text, key, comparison) || string.Equals(Hint, key, comparison) ||
                string.Equals(Caption, key, comparison) ||
                (Row != null && Name != null && string.Equals(Row.Number + "." + Name, key, comparison)));
    }

    sealed class Look
    {
        // x:Name is kept by the XAML name scope; the reverse lookup (NameOf) is internal to Xamarin.Forms.
        static readonly MethodInfo nameOf = typeof(NameScope).GetMethod("NameOf", BindingFlags.Instance | BindingFlags.NonPublic);

        public readonly List<string> Lines = new List<string>();
        public readonly List<Row> Rows = new List<Row>();
        public readonly List<Spot> Spots = new List<Spot>();
        Row row;
        Spot caption;

        public Look(Page page, PendingAlert alert)
        {
            if (page == null)
                Lines.Add("(no page)");
            else
                ShowPage(page);
            if (alert != null)
                Lines.Add("alert " + Quote(alert.Title) + (alert.Message != null ? " " + Flat(alert.Message) : "") +
                    (alert.TakesText ? " [text: " + alert.InitialText + "]" : "") + "  " + string.Join(" ", alert.Buttons.Select(b => "[" + b + "]")));
        }

        public string Text => string.Join(Environment.NewLine, Lines) + Environment.NewLine;

        public static string NameOf(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (NameScope.GetNameScope(e) is NameScope scope && nameOf.Invoke(scope, new object[] { element }) is string name)
                    return name;
            return null;
        }

        void ShowPage(Page page)
        {
            var app = Application.Current;
            var kind = page is PopupPage ? "popup" : IsModal(page, app) ? "modal" : "page";
            var toolbar = page.ToolbarItems.Select(t => "[" + t.Text + "]");
            Lines.Add("== " + kind + " " + Quote(page.Title) + " (" + page.GetType().Name + ")" +
                (page.ToolbarItems.Count > 0 ? "  toolbar: " + string.Join(" ", toolbar) : ""));
            foreach (var item in page.ToolbarItems)
                Spots.Add(new Spot { Element = item, Name = NameOf(item), Text = item.Text });
            if (kind == "page" && app?.MainPage is Shell shell)
                Lines.Add("flyout: " + string.Join(" | ", FlyoutItems(shell).Select(FlyoutTitle).Where(t => !string.IsNullOrEmpty(t))));
            var titleView = Shell.GetTitleView(page) ?? NavigationPage.GetTitleView(page);
            if (titleView != null)
                Walk(titleView);
            foreach (var child in ((IElementController)page).LogicalChildren)
                Walk(child);
        }

        static bool IsModal(Page page, Application app)
        {
            var modals = app?.MainPage?.Navigation.ModalStack ?? new Page[0];
            for (Element e = page; e != null; e = e.Parent)
                if (e is Page p && modals.Contains(p))
                    return true;
            return false;
        }

        public static IEnumerable<Element> FlyoutItems(Shell shell) =>
            ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(group => group);

        public static string FlyoutTitle(Element item) =>
            item is BaseShellItem shellItem ? shellItem.Title : item is MenuItem menuItem ? menuItem.Text : item.ToString();

        void Walk(Element element)
        {
            // Only IsVisible is checked here, so a view with zero opacity, zero size, or scrolled
            // or clipped out of sight is still read and can still be reached by a finger, which a
            // person looking at a real device screen would not see or touch; setting IsVisible to
            // false on a view hides all of its children too, because the walk never descends into
            // them.
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var name = NameOf(element) ?? (row != null ? element.StyleId : null);
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrEmpty(text))
                        Show(Flat(text), "label " + Flat(text));
                    var spot = Add(label, name, Flat(text));
                    caption = string.IsNullOrEmpty(text) ? null : spot;
                    return;
                case Entry entry:
                    Field("entry", entry, name, entry.Placeholder, entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text);
                    return;
                case Editor editor:
                    Field("editor", editor, name, editor.Placeholder, editor.Text);
                    return;
                case SearchBar bar:
                    Field("search", bar, name, bar.Placeholder, bar.Text);
                    return;
                case Button button:
                    Press("button", button, name, button.Text);
                    return;
                case ImageButton button:
                    Press("imagebutton", button, name, name ?? (button.Source as FileImageSource)?.File);
                    return;
                case SfButton button:
                    Press("button", button, name, string.IsNullOrEmpty(button.Text) ? string.Join(" ", Labels(button)) : button.Text);
                    return;
                case Switch toggle:
                    Field("switch", toggle, name, null, toggle.IsToggled ? "on" : "off");
                    return;
                case CheckBox box:
                    Field("checkbox", box, name, null, box.IsChecked ? "checked" : "unchecked");
                    return;
                case RadioButton radio:
                    Press("radio", radio, name, (radio.IsChecked ? "(x) " : "( ) ") + radio.Content, radio.Content?.ToString());
                    return;
                case SfRadioButton radio:
                    Press("radio", radio, name, (radio.IsChecked ? "(x) " : "( ) ") + radio.Text, radio.Text);
                    return;
                case Picker picker:
                    Field("picker", picker, name, picker.Title, picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "");
                    return;
                case DatePicker date:
                    Field("date", date, name, null, date.Date.ToString(date.Format));
                    return;
                case SfComboBox combo:
                    Field("combo", combo, name, combo.Watermark, combo.SelectedItem == null ? "" : combo.GetDisplayText(combo.SelectedItem));
                    return;
                case SfSegmentedControl segments:
                    Field("segments", segments, name, null, Choices(Texts(segments.ItemsSource), segments.SelectedIndex));
                    return;
                case SfTabView tabs:
                    Field("tabs", tabs, name, null, Choices(tabs.Items.Select(t => t.Title), tabs.SelectedIndex));
                    if (tabs.SelectedIndex >= 0 && tabs.SelectedIndex < tabs.Items.Count)
                        Walk(tabs.Items[tabs.SelectedIndex]);
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Show("(busy)", "busy");
                    return;
                case SignaturePad _:
                case SfSignaturePad _:
                    Show("[signature pad]", "signature pad " + name);
                    Add(element, name, null);
                    return;
                case SfListView list:
                    ShowRows(list, name, list.RowViews.Select((view, i) => new Row { List = list, Item = view.BindingContext, Index = i, View = view }));
                    return;
                case ListView list:
                    var cells = list.TemplatedItems;
                    ShowRows(list, name, Enumerable.Range(0, cells.Count).Select(i => new Row
                    {
                        List = list, Item = cells[i].BindingContext, Index = i, Cell = cells[i], View = (cells[i] as ViewCell)?.View ?? (Element)cells[i]
                    }));
                    return;
                case SfDataGrid grid:
                    ShowRows(grid, name, grid.Children.Where(c => Grid.GetRow(c) > 0).Select(c => new Row { List = grid, Item = c.BindingContext, Index = Grid.GetRow(c), View = c }),
                        grid.Children.Where(c => Grid.GetRow(c) == 0).SelectMany(Labels));
                    return;
                case Layout<View> layout when BindableLayout.GetItemsSource(layout) != null:
                    ShowRows(layout, name, layout.Children.Select((view, i) => new Row { List = layout, Item = view.BindingContext, Index = i, View = view }));
                    return;
                case SwipeView swipe:
                    Walk(swipe.Content);
                    return;
            }
            if (element is View tappable && name != null && tappable.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                Add(tappable, name, null);
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child);
        }

        void ShowRows(Element list, string name, IEnumerable<Row> rows, IEnumerable<string> header = null)
        {
            var kind = list is SfDataGrid ? "grid" : "list";
            var first = Lines.Count;
            Lines.Add(kind + (name != null ? " " + name : ""));
            if (header != null && header.Any())
                Lines.Add("   " + string.Join(" | ", header));
            var outer = row;
            foreach (var r in rows)
            {
                if (r.View is VisualElement v && !v.IsVisible)
                    continue;
                r.Number = Rows.Count + 1;
                Rows.Add(r);
                row = r;
                if (r.View is TextCell textCell)
                {
                    r.Parts.Add(textCell.Text);
                    r.Parts.Add(textCell.Detail);
                }
                else
                {
                    Walk(r.View);
                }
                row = outer;
                Lines.Add("  " + r.Number + ". " + string.Join(" | ", r.Parts.Where(p => !string.IsNullOrEmpty(p))));
            }
            if (Lines.Count == first + 1)
                Lines[first] += ": (empty)";
        }

        IEnumerable<string> Labels(View view)
        {
            if (view is Label label)
                return new[] { label.Text };
            return ((IElementController)view).LogicalChildren.OfType<View>().SelectMany(Labels);
        }

        /// <summary>A line of its own, or a part of the row being walked.</summary>
        void Show(string part, string line)
        {
            if (row != null)
                row.Parts.Add(part);
            else
                Lines.Add(line);
        }

        /// <summary>A view with no name, text or placeholder of its own takes the text of the label just before it.</summary>
        Spot Add(Element element, string name, string text, string hint = null)
        {
            var spot = new Spot { Element = element, Name = name, Text = text, Hint = hint, Row = row };
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(text) && string.IsNullOrEmpty(hint) && caption != null && caption.Row == row)
                spot.Caption = caption.Text;
            caption = null;
            Spots.Add(spot);
            return spot;
        }

        void Field(string kind, VisualElement view, string name, string hint, string value)
        {
            var spot = Add(view, name, null, hint);
            hint = string.IsNullOrEmpty(hint) ? spot.Caption : hint;
            var label = kind + (name != null ? " " + name : "") + (!string.IsNullOrEmpty(hint) ? " " + Quote(hint) : "");
            Show("[" + value + "]", label + ": " + value + Disabled(view));
        }

        void Press(string kind, VisualElement view, string name, string shown, string text = null)
        {
            var spot = Add(view, name, Flat(text ?? shown));
            Show("[" + Flat(shown) + "]", kind + " " + (string.IsNullOrEmpty(shown) ? name ?? spot.Caption : Flat(shown)) + Disabled(view));
        }

        static string Disabled(VisualElement view) => view.IsEnabled ? "" : " (disabled)";

        public static List<string> Texts(IEnumerable items) =>
            items == null ? new List<string>() : items.Cast<object>().Select(i => i?.ToString() ?? "").ToList();

        static string Choices(IEnumerable<string> items, int selected) =>
            string.Join(" | ", items.Select((item, i) => i == selected ? "[" + item + "]" : item));

        static string Quote(string text) => "\"" + Flat(text) + "\"";

        /// <summary>One line; icon-font glyphs (private use characters) written as \uXXXX, as tap takes them.</summary>
        public static string Flat(string text) =>
            string.Concat((text ?? "").Replace("\r\n", " / ").Replace('\n', ' ').Trim().Select(c => c >= '\uE000' && c <= '\uF8FF' ? "\\u" + ((int)c).ToString("x4") : c.ToString()));
    }
}
