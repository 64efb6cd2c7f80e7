using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    /// <summary>What a driver's finger does on the customer, item and inventory pages.</summary>
    static class TcFinger
    {
        public const string Printer = "AC:3F:A4:00:00:09";

        public static void Do(Action action)
        {
            DeviceScreen.Run(action);
            TestDevice.Idle();
        }

        /// <summary>The page's views, its Shell title view included.</summary>
        public static IEnumerable<Element> All(Element e)
        {
            var children = ((IElementController)e).LogicalChildren.SelectMany(All);
            if (e is Page page && Shell.GetTitleView(page) is View title)
                children = children.Concat(All(title));
            return new[] { e }.Concat(children);
        }

        public static T Find<T>(Element root) where T : Element => DeviceScreen.Run(() => All(root).OfType<T>().First());

        public static void Navigate(string route) => Do(() => Shell.Current.GoToAsync(route));

        public static void Click(Element root, string text) =>
            Do(() => ((IButtonController)All(root).OfType<Button>().First(b => b.Text == text)).SendClicked());

        /// <summary>Taps the SfButton holding a label with this text.</summary>
        public static void SfClick(Element root, string text) => Do(() =>
            All(root).OfType<Syncfusion.XForms.Buttons.SfButton>().First(b => b.Text == text || All(b).OfType<Label>().Any(l => l.Text == text)).SendClicked());

        public static void Type(Entry entry, string text, bool complete = false) => Do(() =>
        {
            entry.Text = text;
            if (complete)
                ((IEntryController)entry).SendCompleted();
        });

        public static void Tap(View view) => Do(() =>
        {
            for (Element e = view; e != null; e = e.Parent)
            {
                var taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps?.Count > 0)
                {
                    taps.ForEach(t => t.SendTapped((View)e));
                    return;
                }
            }
            throw new InvalidOperationException("Nothing takes the tap");
        });

        /// <summary>The items of a list's rows (group headers left out), in display order.</summary>
        public static List<T> Rows<T>(SfListView list) => DeviceScreen.Run(() => list.RowViews.Select(v => v.BindingContext).OfType<T>().ToList());

        /// <summary>The label texts of a list's rows.</summary>
        public static List<string> Texts(SfListView list) => DeviceScreen.Run(() =>
            list.RowViews.SelectMany(All).OfType<Label>().Select(l => l.Text).ToList());

        public static List<string> Groups(SfListView list) => DeviceScreen.Run(() =>
            list.RowViews.Select(v => v.BindingContext).OfType<Syncfusion.DataSource.GroupResult>().Select(g => g.Key?.ToString()).ToList());

        /// <summary>Answers a Yes/No or OK alert after checking its message.</summary>
        public static void Answer(string message, string button)
        {
            Assert.Equal(message, DeviceScreen.Alert?.Message);
            TestDevice.Answer(button);
        }
    }
}
