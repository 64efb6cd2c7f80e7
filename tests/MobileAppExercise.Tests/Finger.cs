using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    /// <summary>What a driver's finger does on the app's pages, and what the server stand-in kept.</summary>
    static class Finger
    {
        public const string Printer = "AC:3F:A4:00:00:01";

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

        /// <summary>The view of this kind just after the label with this text, as a driver reads the screen.</summary>
        public static T Labelled<T>(Element root, string label) where T : View =>
            DeviceScreen.Run(() => All(root).SkipWhile(e => !(e is Label l && l.Text == label)).OfType<T>().First());

        public static void Navigate(string route) => Do(() => Shell.Current.GoToAsync(route));

        /// <summary>Taps the label with this text (or the view around it that takes the tap).</summary>
        public static void Tap(Page page, string text) =>
            Tap(DeviceScreen.Run(() => All(page).OfType<Label>().First(l => l.Text == text && l.IsVisible)));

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

        public static void Click(Element root, string text) =>
            Do(() => ((IButtonController)All(root).OfType<Button>().First(b => b.Text == text)).SendClicked());

        /// <summary>Taps the SfButton holding a label with this text.</summary>
        public static void SfClick(Element root, string text) => Do(() =>
            All(root).OfType<Syncfusion.XForms.Buttons.SfButton>().First(b => b.Text == text || All(b).OfType<Label>().Any(l => l.Text == text)).SendClicked());

        public static void Toolbar(Page page, string text) =>
            Do(() => ((IMenuItemController)page.ToolbarItems.First(t => t.Text == text)).Activate());

        public static void Type(Page page, string entry, string text, bool enter = false) =>
            Type(DeviceScreen.Run(() => page.FindByName<Entry>(entry)), text, enter);

        public static void Type(Entry entry, string text, bool complete = false) => Do(() =>
        {
            entry.Text = text;
            if (complete)
                ((IEntryController)entry).SendCompleted();
        });

        /// <summary>The FAB on the transaction list, then type and customer through their popups.</summary>
        public static NewTransactionPage NewTransaction(string type, string customer)
        {
            Click(Assert.IsType<TransactionsPage>(TestDevice.Top), "\uf067");
            var page = Assert.IsType<NewTransactionPage>(TestDevice.Top);
            Tap(page, "Transaction Type");
            var types = Assert.IsType<TransactionsTypePopupView>(TestDevice.Top);
            Do(() => types.FindByName<ListView>("transactionTypesListView").SelectedItem = type);
            Tap(page, "Customer");
            var customers = Assert.IsType<CustomersPopupView>(TestDevice.Top);
            Do(() =>
            {
                var list = customers.FindByName<SfListView>("CustomersListView");
                list.TapItem(((IEnumerable<Customers>)list.ItemsSource).First(c => c.Name == customer));
            });
            Assert.Same(page, TestDevice.Top);
            return page;
        }

        public static double Balance(int customerId) =>
            TestDevice.Query(repo => repo.GetItemCustomerByIdAsync(customerId))[0].Balance;

        /// <summary>Connects the printer as Settings does, and gives the file its jobs land in.</summary>
        public static string ConnectPrinter()
        {
            TestDevice.Query(repo => Task.FromResult(repo.SetMacAddress(Printer)));
            return Path.Combine(TestDevice.DataFolder, "storage", Printer + ".txt");
        }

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

        /// <summary>The bodies the server stand-in received at this endpoint, oldest first.</summary>
        public static List<string> Uploads(string name)
        {
            using (var client = new HttpClient())
            {
                var json = client.GetStringAsync(StandInServer.Url + "/uploads/" + name).Result;
                return JsonNode.Parse(json).AsArray().Select(n => n.GetValue<string>()).ToList();
            }
        }
    }
}
