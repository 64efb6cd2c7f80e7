using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    /// <summary>What a driver's finger does on the transaction and payment pages.</summary>
    static class TaFinger
    {
        public const string Printer = "AC:3F:A4:00:00:01";

        public static void Do(Action action)
        {
            DeviceScreen.Run(action);
            TestDevice.Idle();
        }

        static IEnumerable<Element> All(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

        /// <summary>Taps the label with this text (or the view around it that takes the tap).</summary>
        public static void Tap(Page page, string text) => Do(() =>
        {
            var label = All(page).OfType<Label>().First(l => l.Text == text && l.IsVisible);
            for (Element e = label; e != null; e = e.Parent)
            {
                var taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps?.Count > 0)
                {
                    taps.ForEach(t => t.SendTapped((View)e));
                    return;
                }
            }
            throw new InvalidOperationException(text + " takes no tap");
        });

        public static void Click(Element root, string text) =>
            Do(() => ((IButtonController)All(root).OfType<Button>().First(b => b.Text == text)).SendClicked());

        public static void Toolbar(Page page, string text) =>
            Do(() => ((IMenuItemController)page.ToolbarItems.First(t => t.Text == text)).Activate());

        public static void Type(Page page, string entry, string text, bool enter = false) => Do(() =>
        {
            var e = page.FindByName<Entry>(entry);
            e.Text = text;
            if (enter)
                ((IEntryController)e).SendCompleted();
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
    }
}
