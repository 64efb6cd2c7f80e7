/*
 * Drives the transactions list of an activated device after Start of Day, covering new headers,
 * validation, filtering, sorting, voiding, printing, picking, editing, deleting and emailing. Each
 * test acts through the screen helpers of Finger and TestDevice, then checks both the page on top
 * and the rows the repository holds, so a screen action and its stored effect are verified
 * together. PrintedInvoice writes a printed invoice straight into the repository to skip line
 * entry. Tests that print connect a printer whose output file can be read back, and the email test
 * runs a local SMTP server in Python and reads the message it saves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;
using static MobileAppExercise.Tests.Finger;

namespace MobileAppExercise.Tests
{
    public class TransactionsTests
    {
        /// <summary>
        /// Fails the test unless the transactions page is on top, so every helper that uses it also
        /// checks where the app is.
        /// </summary>
        static TransactionsPage List => Assert.IsType<TransactionsPage>(TestDevice.Top);

        /// <summary>
        /// Navigates by the absolute Shell route, replacing whatever stack is open, instead of
        /// pressing back page by page.
        /// </summary>
        static void BackToList() => Do(() => Shell.Current.GoToAsync("//TransactionsPage"));

        /// <summary>
        /// Clicks by the button's current caption, so it follows whatever text the page has set on
        /// btnConfirm.
        /// </summary>
        static void Confirm(NewTransactionPage page) => Click(page, page.FindByName<Button>("btnConfirm").Text);

        /// <summary>
        /// Takes the last header of the type in the order the repository returns them; with the
        /// seeded order present, this relies on the newest row coming last.
        /// </summary>
        static SlsHdr Header(string type) => TestDevice.Query(repo => repo.GetAllOrdersAsync()).Last(h => h.Type == type);

        /// <summary>Taps the row of this reference number on the list, which opens its options popup.</summary>
        static Page TapRow(string refNo)
        {
            // Read before the tap, since the tap puts the options popup on top.
            var page = List;
            Do(() =>
            {
                var list = page.FindByName<SfListView>("transactionsListView");
                // Single throws if no row or several rows carry the reference number.
                list.TapItem(page.viewModel.Transaction.Single(t => t.RefNo == refNo));
            });
            // Returns whatever is on top after the tap, so callers assert the popup type
            // themselves.
            return TestDevice.Top;
        }

        /// <summary>A printed invoice of 2 pieces of Smoked Ham (10.98) for Corner Deli, as the app leaves one.</summary>
        static SlsHdr PrintedInvoice()
        {
            // Takes the next reference number from the repository, as a transaction made through
            // the screens would.
            var refNo = TestDevice.Query(repo => repo.GetRefNo()).ToString();
            // Writes the header directly with PrtFlag Y, so the invoice counts as printed without
            // line entry or a printer.
            TestDevice.Query(repo => repo.InsertSlsHdrAsync(new SlsHdr
            {
                CustomerId = 1, Type = "I", RefNo = refNo, PrtFlag = "Y", TrxBalance = 10.98, Source = "M",
                ShipDate = DateTime.Today.ToString("yyyy-MM-dd"), TrxDate = DateTime.Today.ToString("yyyy-MM-dd"), TruckRteWhseId = 3,
            }));
            // The header is read back by reference number to learn the SlsHdrId the database
            // assigned.
            var header = TestDevice.Query(repo => repo.GetSlsHdrId(refNo))[0];
            // InsertSlsLin is synchronous, so its result is wrapped in a finished task to fit
            // Query.
            TestDevice.Query(repo => System.Threading.Tasks.Task.FromResult(
                repo.InsertSlsLin(header.SlsHdrId, 1, 3.1, 5.49, 10.98, 0, 0, 2, 20, 0, true, "I", 1, "", "", false)));
            // Adds the invoice total to customer 1's balance; the void test sees 125.5 become
            // 136.48.
            TestDevice.Query(repo => repo.UpdateCustomerBalance(10.98, 1, "I", false));
            // Refreshes the list so the new row exists for TapRow.
            Do(() => List.viewModel.RefreshCommand.Execute(null));
            // Returns the stored row rather than the object built above, so fields the database
            // fills are present.
            return TestDevice.Query(repo => repo.GetSlsHdrById(header.SlsHdrId))[0];
        }

        [Fact]
        public void A_new_order_goes_to_line_entry_a_return_asks_its_reason_and_a_payment_goes_to_the_payment_page()
        {
            TestDevice.StartOfDay();

            // Corner Deli is customer 1, as the CustomerId check below shows.
            var page = NewTransaction("Order", "Corner Deli");
            Type(page, "PO", "PO-1");
            Type(page, "Comments", "Back door");
            Confirm(page);
            // Confirming a new order saves its header and opens line entry.
            Assert.IsType<LineItemPage>(TestDevice.Top);
            var order = Header("O");
            // Source M, PrtFlag N and route warehouse 3 are filled by the app; only PO and
            // comments were typed.
            Assert.Equal((1, "PO-1", "Back door", "M", "N", 3), (order.CustomerId, order.PO, order.Comments, order.Source, order.PrtFlag, order.TruckRteWhseId));
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), order.ShipDate);
            // The first number handed out after Start of Day; the return made next gets 100002.
            Assert.Equal("100001", order.RefNo);

            BackToList();
            Confirm(NewTransaction("Return", "Corner Deli"));
            // A return does not open line entry directly; it first asks for a reason.
            var reasons = Assert.IsType<ReasonPopupView>(TestDevice.Top);
            Do(() =>
            {
                var list = reasons.FindByName<ListView>("reasonListView");
                // Setting SelectedItem is the selection itself; line entry opens with no further
                // button.
                list.SelectedItem = list.ItemsSource.Cast<Reason>().First(r => r.Description == "Damaged");
            });
            Assert.IsType<LineItemPage>(TestDevice.Top);
            Assert.Equal("100002", Header("R").RefNo);

            BackToList();
            Confirm(NewTransaction("Payment", "Corner Deli"));
            // A payment opens the payment page instead of line entry.
            Assert.IsType<PaymentPage>(TestDevice.Top);
            BackToList();

            // Reads the group keys from the list's display items, one group per transaction type
            // present.
            var groups = List.FindByName<SfListView>("transactionsListView").DataSource.DisplayItems.OfType<Syncfusion.DataSource.GroupResult>().Select(g => g.Key.ToString());
            // Types are listed as O, P, R, which is not the order the transactions were made in
            // (O, R, P).
            Assert.Equal(new[] { "O", "P", "R" }, groups);
        }

        /// <summary>The toolbar's up button.</summary>
        class HomeItem : Android.Views.IMenuItem
        {
            /// <summary>
            /// Android's home id, by which the activity recognises the up button.
            /// </summary>
            public int ItemId => Android.Resource.Id.Home;
        }

        [Fact]
        public void Confirming_a_header_without_type_and_customer_or_with_a_long_PO_is_refused()
        {
            TestDevice.StartOfDay();
            // Opens a new transaction from the list's add button, found by its glyph text.
            Click(List, "\uf067");
            var page = Assert.IsType<NewTransactionPage>(TestDevice.Top);
            // Run executes on the UI thread; a false return shows the activity did not consume the
            // up press itself.
            Assert.False(Xamarin.Forms.Platform.Android.DeviceScreen.Run(() => Android.App.Activity.Current.OnOptionsItemSelected(new HomeItem())));   // left to the page
            // 26 characters, one over the 25 the page accepts.
            Type(page, "PO", new string('x', 26));
            Confirm(page);
            // All three problems are reported, one alert each, in this order: PO length, then
            // type, then customer.
            foreach (var message in new[] { "PO cannot be more than 25 characters.", "Please select a Transaction Type.", "Please select a Customer." })
            {
                Assert.Equal(message, Xamarin.Forms.Platform.Android.DeviceScreen.Alert.Message);
                TestDevice.Answer("OK");
            }
            // Refused input keeps the same page on top and saves nothing: the seeded order stays
            // the only header.
            Assert.Same(page, TestDevice.Top);
            Assert.Single(TestDevice.Query(repo => repo.GetAllOrdersAsync()));
        }

        [Fact]
        public void The_filter_popup_and_the_today_switch_narrow_the_list()
        {
            TestDevice.StartOfDay();
            var invoice = PrintedInvoice();
            var page = List;
            // Before filtering, the list holds the seeded order 90001 and then the new invoice.
            Assert.Equal(new[] { "90001", invoice.RefNo }, page.viewModel.Transaction.Select(t => t.RefNo));

            // The filter icon sits in the Shell title view, not in the page content.
            Click((View)Shell.GetTitleView(page), "\uf0b0");
            var filter = Assert.IsType<TransactionsFilterPopup>(TestDevice.Top);
            // Choosing Invoices and pressing APPLY drops the order and leaves only the invoice.
            Do(() => filter.FindByName<Picker>("filterPicker").SelectedItem = "Invoices");
            Click(filter, "APPLY");
            Assert.Equal(new[] { invoice.RefNo }, page.viewModel.Transaction.Select(t => t.RefNo));

            Click((View)Shell.GetTitleView(page), "\uf0b0");
            // RESET clears the filter, so the order is back before the today switch is turned on.
            Click(Assert.IsType<TransactionsFilterPopup>(TestDevice.Top), "RESET");
            // Sets the view model's Toggled flag directly instead of flipping a control.
            Do(() => page.viewModel.Toggled = true);
            // Today: the printed invoice ships today; the seeded order ships on 2024-05-06.
            Assert.Equal(new[] { invoice.RefNo }, page.viewModel.Transaction.Select(t => t.RefNo));
        }

        [Fact]
        public void The_sort_popup_orders_each_type_by_the_chosen_field_and_direction()
        {
            TestDevice.StartOfDay();
            var first = PrintedInvoice();
            var second = PrintedInvoice();
            var page = List;

            // Opens the sort popup from its icon in the title view.
            Click((View)Shell.GetTitleView(page), "\uf160");
            var popup = Assert.IsType<SortPopup>(TestDevice.Top);
            Do(() =>
            {
                // Segment 1 picks the direction that, with RefNo, lists the second invoice before
                // the first.
                popup.FindByName<Syncfusion.XForms.Buttons.SfSegmentedControl>("sort").SelectedIndex = 1;
                var list = popup.FindByName<ListView>("sortListView");
                // Single requires exactly one sort option for RefNo.
                list.SelectedItem = list.ItemsSource.Cast<Sort>().Single(s => s.SortBy == "RefNo");
                // Raises the row-tapped event for the selected option, which applies the sort and
                // closes the popup, as the next assertion checks.
                list.NotifyRowTapped(1, null);
            });
            Assert.Same(page, TestDevice.Top);
            // Reads the rows in display order with groups flattened, so sort and group order are
            // checked together.
            var rows = page.FindByName<SfListView>("transactionsListView").DataSource.DisplayItems.OfType<SlsHdrDisplay>().Select(t => t.RefNo);
            // Both invoices come before the seeded order 90001, and within the invoices the second
            // precedes the first.
            Assert.Equal(new[] { second.RefNo, first.RefNo, "90001" }, rows);
        }

        [Fact]
        public void Voiding_a_printed_invoice_restores_truck_stock_and_balance_and_copies_it_unprinted()
        {
            TestDevice.StartOfDay();
            var invoice = PrintedInvoice();
            // 125.5 before the invoice plus its 10.98 total.
            Assert.Equal(136.48, Balance(1), 2);

            // A tapped invoice row opens the invoice options popup.
            var options = Assert.IsType<InvoiceOptionsPopupView>(TapRow(invoice.RefNo));
            Tap(options, "Void");
            Assert.Equal($"Transaction #{invoice.RefNo} has been voided.", Xamarin.Forms.Platform.Android.DeviceScreen.Alert.Message);
            TestDevice.Answer("OK");

            // The voided invoice's 2 pieces go back to truck stock, which then reads 22.
            Assert.Equal(22, TestDevice.Query(repo => repo.GetTruckItemData(1))[0].totQoh);
            // The balance drops by 10.98 to where it stood before the invoice.
            Assert.Equal(125.5, Balance(1), 2);
            var headers = TestDevice.Query(repo => repo.GetAllOrdersAsync()).Where(h => h.Type == "I").ToList();
            // The original keeps its reference number and is marked Void 1.
            Assert.Equal(1, headers.Single(h => h.RefNo == invoice.RefNo).Void);
            // Voiding adds a second invoice header under a new number: unprinted, not void, with
            // its one line copied.
            var copy = headers.Single(h => h.RefNo != invoice.RefNo);
            Assert.Equal(("N", 0), (copy.PrtFlag, copy.Void));
            Assert.Single(TestDevice.Query(repo => repo.GetSlsLinAsync(copy.SlsHdrId)));
            // Voided rows drop out of the list.
            Assert.DoesNotContain(List.viewModel.Transaction, t => t.RefNo == invoice.RefNo);
        }

        [Fact]
        public void Truck_stock_is_taken_once_when_an_invoice_first_prints_and_void_gives_it_back()
        {
            TestDevice.StartOfDay();
            // Printing needs a connected printer; its output file is not read in this test.
            ConnectPrinter();
            // Local function reading truck stock for item 3, which the item code 200001 draws on.
            int Stock() => TestDevice.Query(repo => repo.GetTruckItemData(3))[0].totQoh;
            var page = LineEntryTests.NewTransaction("C003", "Invoice");      // two copies print
            LineEntryTests.AddLine(page, "200001", 15);
            var refNo = page.viewModel.Transaction[0].RefNo;
            // Adding the line of 15 leaves stock untouched at 48; only printing takes it.
            Assert.Equal(48, Stock());

            Toolbar(ReviewTests.OpenReview(page, "Review Invoice"), "Print Invoice");
            // Answers Yes to each alert until none remains, whatever their count.
            while (Xamarin.Forms.Platform.Android.DeviceScreen.Alert != null)
                TestDevice.Answer("Yes");
            // Printing takes the 15 pieces once: 48 - 15 = 33.
            Assert.Equal(33, Stock());
            Tap(TapRow(refNo), "Print");
            while (Xamarin.Forms.Platform.Android.DeviceScreen.Alert != null)
                TestDevice.Answer("Yes");
            // A reprint from the row does not take stock again.
            Assert.Equal(33, Stock());

            Tap(TapRow(refNo), "Void");
            TestDevice.Answer("OK");
            // Void gives the 15 back, returning stock to 48.
            Assert.Equal(48, Stock());
        }

        [Fact]
        public void A_line_picked_from_the_item_list_keeps_the_ordered_price_and_cents_off()
        {
            TestDevice.StartOfDay();
            // Pick/Verify on the seeded order 90001 opens line entry for picking.
            Tap(TapRow("90001"), "Pick/Verify");
            var picking = Assert.IsType<LineItemPage>(TestDevice.Top);

            LineEntryTests.AddLine(picking, "200001", 5);      // ordered at 2.79 less 0.10; Corner Deli's price is now 2.99

            // Single finds the line of item 3, the one the code 200001 maps to.
            var line = TestDevice.Query(repo => repo.GetSlsLinAsync(picking.viewModel.SlshdrId)).Single(l => l.ItemId == 3);
            // Picking sets PickQty and PickFlag Y but keeps GrossPrice and CentsOff from the
            // order, not the customer's current price.
            Assert.Equal((5, 2.79, 0.10, "Y"), (line.PickQty, line.GrossPrice, line.CentsOff, line.PickFlag));
        }

        [Fact]
        public void A_printed_invoice_can_be_viewed_and_only_its_PO_and_comments_edited()
        {
            TestDevice.StartOfDay();
            var invoice = PrintedInvoice();

            // View opens InvoiceViewPage; the test only checks its type and leaves.
            Tap(TapRow(invoice.RefNo), "View");
            var view = Assert.IsType<InvoiceViewPage>(TestDevice.Top);
            BackToList();

            Tap(TapRow(invoice.RefNo), "Edit");
            var edit = Assert.IsType<NewTransactionPage>(TestDevice.Top);
            // SelectedCustomerText carries a prefix before ": "; the part after it is the customer
            // name.
            Assert.Equal("Corner Deli", ((ViewModels.NewTransactionsPageViewModel)edit.BindingContext).SelectedCustomerText.Split(": ")[1]);
            Type(edit, "PO", "PO-9");
            // The ship date is changed too, to show that it is not saved for a printed invoice.
            Do(() => edit.FindByName<DatePicker>("shipDate").Date = DateTime.Today.AddDays(3));
            Confirm(edit);
            // Saving a printed invoice's edit shows an alert and returns to the list, not to line
            // entry.
            TestDevice.Answer("OK");
            Assert.IsType<TransactionsPage>(TestDevice.Top);
            var saved = TestDevice.Query(repo => repo.GetSlsHdrById(invoice.SlsHdrId))[0];
            // PO is stored while the ship date stays as it was.
            Assert.Equal(("PO-9", invoice.ShipDate), (saved.PO, saved.ShipDate));
        }

        [Fact]
        public void An_order_row_edits_its_header_picks_and_prints()
        {
            TestDevice.StartOfDay();
            var printer = ConnectPrinter();
            // The seeded order is the only header after Start of Day.
            var order = TestDevice.Query(repo => repo.GetAllOrdersAsync()).Single();

            Tap(TapRow("90001"), "Edit");
            var edit = Assert.IsType<NewTransactionPage>(TestDevice.Top);
            Type(edit, "PO", "PO-779");
            Confirm(edit);
            // Editing an unprinted order's header returns to line entry.
            Assert.IsType<LineItemPage>(TestDevice.Top);
            Assert.Equal("PO-779", TestDevice.Query(repo => repo.GetSlsHdrById(order.SlsHdrId))[0].PO);
            BackToList();

            Tap(TapRow("90001"), "Print");
            // The first alert is answered Yes; the loop then answers Yes where offered, else OK,
            // until none remains.
            TestDevice.Answer("Yes");
            while (Xamarin.Forms.Platform.Android.DeviceScreen.Alert != null)
                TestDevice.Answer(Xamarin.Forms.Platform.Android.DeviceScreen.Alert.Buttons.Contains("Yes") ? "Yes" : "OK");
            // The printer output file holds the order's reference number.
            Assert.Contains("90001", File.ReadAllText(printer));
            Assert.IsType<TransactionsPage>(TestDevice.Top);

            Tap(TapRow("90001"), "Pick/Verify");
            Assert.IsType<LineItemPage>(TestDevice.Top);
            // After printing and opening picking, the order's stored TrxBalance is 0.
            Assert.Equal(0, TestDevice.Query(repo => repo.GetSlsHdrById(order.SlsHdrId))[0].TrxBalance);
        }

        [Fact]
        public void Deleting_a_payment_by_swipe_gives_its_amount_back_to_the_customer()
        {
            TestDevice.StartOfDay();
            Confirm(NewTransaction("Payment", "Corner Deli"));
            var payment = Assert.IsType<PaymentPage>(TestDevice.Top);
            // The amount is typed with enter pressed, then the page is left by its Exit toolbar
            // item.
            Type(payment, "payAmount", "25", enter: true);
            Toolbar(payment, "Exit");
            // 125.5 less the 25 paid.
            Assert.Equal(100.5, Balance(1), 2);
            var refNo = Header("P").RefNo;

            // Swiping the payment row starts its deletion; a Yes confirmation and an OK follow.
            Do(() => List.FindByName<SfListView>("transactionsListView").SwipeItem(List.viewModel.Transaction.Single(t => t.RefNo == refNo)));
            TestDevice.Answer("Yes");
            Assert.Equal($"Payment #{refNo} was deleted.", Xamarin.Forms.Platform.Android.DeviceScreen.Alert.Message);
            TestDevice.Answer("OK");
            // The 25 goes back to the balance, and no payment header remains.
            Assert.Equal(125.5, Balance(1), 2);
            Assert.DoesNotContain(TestDevice.Query(repo => repo.GetAllOrdersAsync()), h => h.Type == "P");
        }

        [Fact]
        public void A_header_with_an_empty_ship_date_is_listed_with_the_others()
        {
            TestDevice.StartOfDay();
            // An order inserted straight into the repository with an empty ShipDate and Source PC.
            TestDevice.Query(repo => repo.InsertSlsHdrAsync(new SlsHdr { CustomerId = 1, Type = "O", RefNo = "90002", ShipDate = "", PrtFlag = "N", Source = "PC", TruckRteWhseId = 3 }));
            Do(() => List.viewModel.RefreshCommand.Execute(null));

            // Both the empty-date header and the seeded order appear, so an empty date drops no
            // rows.
            Assert.Contains(List.viewModel.Transaction, t => t.RefNo == "90002");
            Assert.Contains(List.viewModel.Transaction, t => t.RefNo == "90001");
        }

        [Fact]
        public void Email_sends_the_invoice_PDF_to_the_SMTP_server_of_the_settings()
        {
            TestDevice.StartOfDay();
            var invoice = PrintedInvoice();
            var folder = Path.Combine(TestDevice.DataFolder, "mail");
            Directory.CreateDirectory(folder);
            // Port 0 lets the system pick a free loopback port; the listener stops at once so the
            // SMTP sink can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var control = TestDevice.Query(repo => repo.GetControlData())[0];
            // The settings already point mail at loopback; only the port is changed to the sink's.
            Assert.Equal("127.0.0.1", control.RptMailServer);
            control.RptMailPort = port.ToString();
            TestDevice.Query(repo => repo.UpdateControlAsync(control));

            // An older invoice whose number holds this one's stays in the download folder.
            var downloads = Path.Combine(TestDevice.DataFolder, "storage", "Download");
            Directory.CreateDirectory(downloads);
            // The name holds Invoice_ and this invoice's number inside a longer number, so a match
            // on the number alone would pick it up.
            var older = Path.Combine(downloads, $"Invoice_9{invoice.RefNo}_older.pdf");
            File.WriteAllText(older, "older invoice");

            // The sink runs only around the Email action; disposing closes its standard input, on
            // which the script waits before stopping.
            using (var sink = SmtpSink(folder, port))
            {
                Tap(TapRow(invoice.RefNo), "Email");
                // The prompt starts with the customer's address, accepted with OK.
                Assert.Equal("deli@corner.example", Xamarin.Forms.Platform.Android.DeviceScreen.Alert.InitialText);
                TestDevice.Answer("OK");
                Assert.Equal("Email sent to Corner Deli.", Xamarin.Forms.Platform.Android.DeviceScreen.Alert.Message);
                TestDevice.Answer("OK");
            }

            // Exactly one message reached the sink.
            var mail = File.ReadAllText(Directory.GetFiles(folder).Single());
            Assert.Contains($"Subject: Invoice {invoice.RefNo}", mail);
            Assert.Contains("deli@corner.example", mail);
            Assert.Contains("office@demofoods.example", mail);
            Assert.Contains($"Invoice_{invoice.RefNo}.pdf", mail);
            // The older file's content, in the form an attachment would carry it, must not appear
            // in the message.
            Assert.DoesNotContain(Convert.ToBase64String(File.ReadAllBytes(older)), mail);
            // The download folder ends with only the older file: the new PDF is not left there.
            Assert.Equal(new[] { older }, Directory.GetFiles(downloads));
        }

        /// <summary>Debian's aiosmtpd on 127.0.0.1: AUTH without TLS, DATA answered in its own words, each message kept as a file.</summary>
        static Process SmtpSink(string folder, int port)
        {
            // Python script: accepts any login without TLS, saves each message's raw content as a
            // .eml file in the folder given first, listens on the port given second, prints ready
            // once listening and runs until its standard input closes.
            const string script = @"
import sys, os, uuid
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult
class Sink:
    async def handle_DATA(self, server, session, envelope):
        with open(os.path.join(sys.argv[1], uuid.uuid4().hex + '.eml'), 'wb') as f:
            f.write(envelope.original_content)
        return '250 Ok: queued as 4F2A1'
c = Controller(Sink(), hostname='127.0.0.1', port=int(sys.argv[2]), auth_require_tls=False,
               authenticator=lambda *a: AuthResult(success=True))
c.start()
print('ready', flush=True)
sys.stdin.read()
c.stop()
";
            // Passes the script and its two arguments directly, without a shell; stdin and stdout
            // are redirected for the stop signal and the ready line.
            var process = Process.Start(new ProcessStartInfo("/usr/bin/python3")
            {
                ArgumentList = { "-c", script, folder, port.ToString() },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            // Blocks until the server reports it is listening, so the Email tap never meets a
            // closed port.
            Assert.Equal("ready", process.StandardOutput.ReadLine());
            return process;
        }
    }
}
