/*
 * Prints invoices, orders and returns from the review page and checks the printer file text and
 * the saved header. Setup reuses NewTransaction, AddLine and PickReason from LineEntryTests and
 * OpenReview from ReviewTests. Some tests first change the database directly through Execute,
 * adding an invoice column or setting a customer's discount or surcharge, before the transaction
 * is made. Each test sets the printer address with SetMacAddress so that output goes to the file
 * PrinterText reads, and several end by checking that the app is back on the transactions list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Services;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    /// <summary>Printing (#6) from the review page.</summary>
    public class PrintTests
    {
        const string Mac = "AC3FA4000002";

        /// <summary>
        /// Depth-first walk that yields the element, then each logical child's subtree in child
        /// order.
        /// </summary>
        static IEnumerable<Element> Walk(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Walk));

        static string PrinterText() => File.ReadAllText(Path.Combine(TestDevice.DataFolder, "storage", Mac + ".txt"));

        /// <summary>
        /// Runs raw SQL on the app's database file through a new SQLiteAsyncConnection, passing the
        /// task to TestDevice.Query.
        /// </summary>
        static void Execute(string sql) =>
            TestDevice.Query(repo => new SQLiteAsyncConnection(FileAccessHelper.GetLocalFilePath("manchego.db3")).ExecuteAsync(sql));

        /// <summary>A column of the invoice style that the app's field list does not know.</summary>
        static void UnknownColumn() =>
            Execute("INSERT INTO Columns (invoiceStyleId, fieldName, uniqueFieldName, fieldSequence, fieldLabel, fieldAlignment) VALUES (1, 'SugRet', '[SugRetail]', 6, 'Retail', 'R')");

        /// <summary>Prints the transaction from its review page and says the print was OK.</summary>
        static void PrintFromReview(LineItemPage page, string review, string print)
        {
            // Opens review under one toolbar label and prints under the other, then says Yes to
            // the first prompt and to every follow-up until none remains.
            Finger.Toolbar(ReviewTests.OpenReview(page, review), print);
            TestDevice.Answer("Yes");
            while (DeviceScreen.Alert != null)
                TestDevice.Answer("Yes");
        }

        [Fact]
        public void Printing_from_review_for_C003_prints_a_second_copy_and_marks_it_printed()
        {
            TestDevice.StartOfDay();
            DeviceScreen.Run(() => App.ItemRepo.SetMacAddress(Mac));
            var page = LineEntryTests.NewTransaction("C003", "Invoice");
            LineEntryTests.AddLine(page, "200001", 2);
            int id = page.viewModel.SlshdrId;
            var review = ReviewTests.OpenReview(page, "Review Invoice");

            DeviceScreen.Run(() => ((IMenuItemController)review.ToolbarItems.Single(t => t.Text == "Print Invoice")).Activate());
            TestDevice.Idle();
            Assert.Equal("Would you like to print transaction?", DeviceScreen.Alert?.Message);
            TestDevice.Answer("Yes");
            // For C003 the second prompt offers a second copy instead of asking whether the print
            // was OK; after Yes no alert remains and two copies are in the file.
            Assert.Contains("Second copy will print next", DeviceScreen.Alert?.Message);
            TestDevice.Answer("Yes");
            Assert.Null(DeviceScreen.Alert?.Message);

            Assert.Equal(2, PrinterText().Split("Swiss Cheese").Length - 1);
            Assert.Equal("Y", TestDevice.Query(repo => repo.GetSlsHdrById(id))[0].PrtFlag);
            Assert.IsType<TransactionsPage>(TestDevice.Top);
        }
    
        [Fact]
        public void An_invoice_for_Lakeside_Market_prints_with_its_chain_and_price()
        {
            TestDevice.StartOfDay();
            DeviceScreen.Run(() => App.ItemRepo.SetMacAddress(Mac));
            // With the unknown column added, the print must still carry the customer name and the
            // price.
            UnknownColumn();
            var page = LineEntryTests.NewTransaction("C002", "Invoice");
            LineEntryTests.AddLine(page, "200001", 2);
            Finger.Toolbar(ReviewTests.OpenReview(page, "Review Invoice"), "Print Invoice");
            TestDevice.Answer("Yes");
            Assert.Contains("Transaction print OK?", DeviceScreen.Alert?.Message);
            TestDevice.Answer("Yes");

            Assert.Contains("Lakeside Market", PrinterText());
            Assert.Contains("2.69", PrinterText());
            Assert.IsType<TransactionsPage>(TestDevice.Top);
        }

        [Fact]
        public void With_a_signature_required_a_draft_prints_first_then_the_signed_invoice()
        {
            TestDevice.StartOfDay();
            DeviceScreen.Run(() => App.ItemRepo.SetMacAddress(Mac));
            UnknownColumn();
            // The signature setting is switched on and saved before the transaction is made.
            Finger.Navigate("//settings");
            var settings = Assert.IsType<SettingsView>(TestDevice.Top);
            Finger.Do(() => Finger.Labelled<Switch>(settings, "Signature Required").IsToggled = true);
            Finger.SfClick(settings, "Save");
            TestDevice.Answer("OK");
            var page = LineEntryTests.NewTransaction("C001", "Invoice");
            LineEntryTests.AddLine(page, "200001", 2);
            int id = page.viewModel.SlshdrId;
            var review = ReviewTests.OpenReview(page, "Review Invoice");

            DeviceScreen.Run(() => ((IMenuItemController)review.ToolbarItems.Single(t => t.Text == "Print Invoice")).Activate());
            TestDevice.Idle();
            TestDevice.Answer("Yes");                                  // the popup asks first, then prints the draft
            Assert.Contains("INVOICE - DRAFT", PrinterText());
            // The signature popup is read off the popup stack after the draft has printed.
            var popup = DeviceScreen.Run(() => Assert.IsType<SignaturePopup>(PopupNavigation.PopupStack.Last()));
            DeviceScreen.Run(() =>
            {
                // One stroke from (10,10) to (200,60) gives the pad something to save.
                popup.FindByName<SignaturePad>("sigPad").AddStroke(new[] { new Point(10, 10), new Point(200, 60) });
                ((IButtonController)popup.FindByName<Button>("btnSave")).SendClicked();
            });
            TestDevice.Idle();
            // Yes here prints the signed invoice, and then the usual print-OK question follows.
            TestDevice.Answer("Yes");
            Assert.Contains("Transaction print OK?", DeviceScreen.Alert?.Message);
            TestDevice.Answer("Yes");

            Assert.Equal(2, PrinterText().Split("Swiss Cheese").Length - 1);   // draft and signed copy
            var hdr = TestDevice.Query(repo => repo.GetSlsHdrById(id))[0];
            Assert.Equal("Y", hdr.PrtFlag);
            // The saved header holds the captured signature.
            Assert.NotEmpty(hdr.Signature);
            Assert.IsType<TransactionsPage>(TestDevice.Top);
        }

        [Fact]
        public void An_invoice_with_two_return_lines_prints_its_sales_totals_once()
        {
            TestDevice.StartOfDay();
            DeviceScreen.Run(() => App.ItemRepo.SetMacAddress(Mac));
            var page = LineEntryTests.NewTransaction("C002", "Invoice");
            LineEntryTests.AddLine(page, "200001", 2);
            // After one sale line, the type button switches to returns and DMG is picked, so the
            // next two lines are returns.
            DeviceScreen.Run(() => ((IButtonController)page.FindByName<Button>("btnType")).SendClicked());
            TestDevice.Idle();
            LineEntryTests.PickReason("DMG");
            LineEntryTests.AddLine(page, "200001", 1);
            LineEntryTests.AddLine(page, "100002", 1);
            PrintFromReview(page, "Review Invoice", "Print Invoice");

            // The sales totals heading appears once, even with two return lines.
            Assert.Equal(1, PrinterText().Split("Sales Totals:").Length - 1);
        }

        [Fact]
        public void A_volume_discount_customer_gets_the_discount_of_a_weight_between_two_bands()
        {
            TestDevice.StartOfDay();
            DeviceScreen.Run(() => App.ItemRepo.SetMacAddress(Mac));
            // Flags C001 for volume discounts in the database before its transaction opens.
            Execute("UPDATE Customers SET VolumeDisc = 1 WHERE CustomerCode = 'C001'");
            var page = LineEntryTests.NewTransaction("C001", "Invoice");
            LineEntryTests.AddLine(page, "200001", 199);       // 99.5 lb at 0.5 lb each
            PrintFromReview(page, "Review Invoice", "Print Invoice");

            // 99.5 lb falls between two discount bands, and the printout must show −$1.99.
            Assert.Contains("Discount: ! U1 X 699 -$1.99", PrinterText());
        }

        [Fact]
        public void An_order_for_a_customer_with_a_fixed_surcharge_totals_the_lines_and_the_surcharge()
        {
            TestDevice.StartOfDay();
            DeviceScreen.Run(() => App.ItemRepo.SetMacAddress(Mac));
            // Gives C001 surcharge 1 before the order is made.
            Execute("UPDATE Customers SET surchargeId = 1 WHERE CustomerCode = 'C001'");
            var page = LineEntryTests.NewTransaction("C001", "Order");
            LineEntryTests.AddLine(page, "200001", 2);
            int id = page.viewModel.SlshdrId;
            PrintFromReview(page, "Review Order", "Print Order");

            // After printing, the balance is 2 × 2.99 = 5.98 for the lines plus the 2.50
            // surcharge, or 8.48.
            Assert.Equal(2 * 2.99 + 2.5, TestDevice.Query(repo => repo.GetSlsHdrById(id))[0].TrxBalance, 2);
        }

        [Fact]
        public void A_return_printed_from_review_lands_in_the_printer_file_as_a_return_and_is_marked_printed()
        {
            TestDevice.StartOfDay();
            DeviceScreen.Run(() => App.ItemRepo.SetMacAddress(Mac));
            var list = Assert.IsType<TransactionsPage>(TestDevice.Top);
            // Builds the return with the same steps as NewTransaction, but searches the tree with
            // Walk and picks the Return type.
            DeviceScreen.Run(() => ((IButtonController)Walk(list).OfType<Button>().First(b => b.Text == "\uf067")).SendClicked());
            TestDevice.Idle();
            var newPage = Assert.IsType<NewTransactionPage>(TestDevice.Top);
            var customer = TestDevice.Query(repo => repo.GetAllCustomersAsync()).Single(c => c.CustomerCode == "C001");
            DeviceScreen.Run(() =>
            {
                newPage.FindByName<ListView>("CustomersListView").SelectedItem = customer;
                var frame = Walk(newPage).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                frame.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(frame);
            });
            TestDevice.Idle();
            DeviceScreen.Run(() => ((TransactionsTypePopupView)PopupNavigation.PopupStack.Last())
                .FindByName<ListView>("transactionTypesListView").SelectedItem = "Return");
            TestDevice.Idle();
            DeviceScreen.Run(() => ((IButtonController)newPage.FindByName<Button>("btnConfirm")).SendClicked());
            TestDevice.Idle();
            // After confirm, a return opens the reason popup, which is answered before the line
            // page is read from the top.
            LineEntryTests.PickReason("DMG");
            var page = Assert.IsType<LineItemPage>(TestDevice.Top);
            LineEntryTests.AddLine(page, "200001", 2);
            int id = page.viewModel.SlshdrId;
            var review = ReviewTests.OpenReview(page, "Review Return");

            DeviceScreen.Run(() => ((IMenuItemController)review.ToolbarItems.Single(t => t.Text == "Print Return")).Activate());
            TestDevice.Idle();
            Assert.Equal("Would you like to print transaction?", DeviceScreen.Alert?.Message);
            TestDevice.Answer("Yes");
            Assert.Contains("Transaction print OK?", DeviceScreen.Alert?.Message);
            TestDevice.Answer("Yes");

            Assert.Contains("! U1 X 350 RETURN! U1", PrinterText());     // the heading names a return, not an invoice
            Assert.Contains("Swiss Cheese", PrinterText());
            Assert.Equal("Y", TestDevice.Query(repo => repo.GetSlsHdrById(id))[0].PrtFlag);
            Assert.IsType<TransactionsPage>(TestDevice.Top);
        }
    }
}
