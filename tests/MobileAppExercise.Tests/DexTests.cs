/*
 * Checks what printing an invoice for a DEX customer writes to the DEX app's route file, and what
 * happens when printing fails or the driver declines. DexInvoice marks C001 as DEX in the
 * database, connects a printer and opens a new invoice. PrintDexInvoice adds a line of 200001,
 * prints from the review page and answers "Transaction print OK?" and then "Dex Invoice?" in that
 * order. The tests then read storage/dex/route.txt or check that it was not written.
 */
using System.IO;
using System.Linq;
using MobileAppExercise.Views;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    /// <summary>DEX (#6): a printed invoice for a DEX customer goes to the DEX app as route text.</summary>
    public class DexTests
    {
        /// <summary>
        /// Where the DEX route text is expected to land, under the test device's data folder.
        /// </summary>
        static string RouteFile => Path.Combine(TestDevice.DataFolder, "storage", "dex", "route.txt");

        /// <summary>Marks C001 as DEX and starts an invoice for it.</summary>
        static LineItemPage DexInvoice()
        {
            TestDevice.StartOfDay();
            // A direct connection to the app's database file, so a column can be set that the
            // app's screens do not set.
            var db = new SQLiteAsyncConnection(FileAccessHelper.GetLocalFilePath("manchego.db3"));
            TestDevice.Query(async repo =>
            {
                // As the server's data would mark C001.
                await db.ExecuteAsync("UPDATE Customers SET Dex = 1 WHERE CustomerCode = ?", "C001");
                // The MAC address is the Query's result; a later test creates a folder named after
                // it to stop print jobs landing.
                return repo.SetMacAddress("AC3FA4000002");
            });
            return LineEntryTests.NewTransaction("C001", "Invoice");
        }

        static void Print(LineItemPage page)
        {
            var review = ReviewTests.OpenReview(page, "Review Invoice");
            // The toolbar item is activated on the UI thread, and Idle then waits for the print
            // prompt.
            DeviceScreen.Run(() => ((IMenuItemController)review.ToolbarItems.Single(t => t.Text == "Print Invoice")).Activate());
            TestDevice.Idle();
            TestDevice.Answer("Yes");                                  // print the transaction
        }

        /// <summary>Prints a DEX invoice of 200001 and answers "Dex Invoice?".</summary>
        static void PrintDexInvoice(string answer, bool cases = false)
        {
            var page = DexInvoice();
            // With cases the quantity of 2 goes into the case field rather than the piece field.
            if (cases)
                LineEntryTests.AddLine(page, "200001", 2, "entryCaseQty");
            else
                LineEntryTests.AddLine(page, "200001", 2);
            Print(page);
            // The printed invoice must be confirmed before the DEX prompt appears; the two
            // questions come in this order.
            Assert.Contains("Transaction print OK?", DeviceScreen.Alert?.Message);
            TestDevice.Answer("Yes");
            Assert.Contains("Dex Invoice?", DeviceScreen.Alert?.Message);
            TestDevice.Answer(answer);
        }

        [Fact]
        public void Printing_an_invoice_for_a_DEX_customer_sends_the_route_to_the_DEX_app()
        {
            PrintDexInvoice("Yes");

            var route = File.ReadAllText(RouteFile);
            // The route text uses CRLF line ends, which the checks spell out.
            Assert.Contains("CUST_NUMBER C001\r\n", route);
            Assert.Contains("CUST_NAME \"Corner Deli\"", route);
            Assert.Contains("PRODUCT 200001\r\nUPC 099999000031", route);
        }

        [Fact]
        public void A_line_entered_in_cases_reaches_the_DEX_app_by_the_case()
        {
            PrintDexInvoice("Yes", cases: true);

            // Two cases go as QUANT 2 at the case price 35.88, which is 12 pieces at 2.99, with
            // PACKTYPE CA.
            Assert.Contains("UPC 099999000031 099999000031 12\r\nDESC \"Swiss Cheese 8oz\"\r\nQUANT 2\r\nPRICE 35.88\r\nPACKTYPE CA", File.ReadAllText(RouteFile));
        }

        [Fact]
        public void A_line_of_cases_and_pieces_reaches_the_DEX_app_as_its_pieces_in_all()
        {
            var page = DexInvoice();
            // One case and two pieces reach the route file as pieces: 12 + 2 = 14 at the piece
            // price 2.99, with no PACKTYPE line.
            LineEntryTests.AddLine(page, "200001", 2, cases: 1);
            Print(page);
            // The print confirmation and the DEX prompt are answered without checking their text.
            TestDevice.Answer("Yes");
            TestDevice.Answer("Yes");

            Assert.Contains("UPC 099999000031\r\nDESC \"Swiss Cheese 8oz\"\r\nQUANT 14\r\nPRICE 2.99\r\n", File.ReadAllText(RouteFile));
        }

        [Fact]
        public void A_DEX_invoice_that_fails_to_print_is_neither_marked_printed_nor_taken_from_the_truck()
        {
            var page = DexInvoice();
            LineEntryTests.AddLine(page, "200001", 2);
            int id = page.viewModel.SlshdrId;
            // The printer takes no job: where its jobs land there is a folder.
            Directory.CreateDirectory(Path.Combine(TestDevice.DataFolder, "storage", "AC3FA4000002.txt"));
            Print(page);

            Finger.Answer("There was an issue printing.", "OK");
            Assert.Null(DeviceScreen.Alert);
            // The failed print leaves the header's print flag at "N".
            Assert.Equal("N", TestDevice.Query(repo => repo.GetSlsHdrById(id))[0].PrtFlag);
            // Item 3 still has its 48 on the truck, so nothing was taken off for the unprinted
            // invoice.
            Assert.Equal(48, TestDevice.Query(repo => repo.GetTruckItemData(3))[0].totQoh);
        }

        [Fact]
        public void Answering_No_to_Dex_Invoice_sends_nothing_to_the_DEX_app()
        {
            PrintDexInvoice("No");

            // Declining writes no route file and returns to the transaction list.
            Assert.False(File.Exists(RouteFile));
            Assert.IsType<TransactionsPage>(TestDevice.Top);
        }
    }
}
