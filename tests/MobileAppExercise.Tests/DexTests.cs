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
        static string RouteFile => Path.Combine(TestDevice.DataFolder, "storage", "dex", "route.txt");

        /// <summary>Marks C001 as DEX, prints an invoice and answers "Dex Invoice?".</summary>
        static void PrintDexInvoice(string answer, bool cases = false)
        {
            TestDevice.StartOfDay();
            var db = new SQLiteAsyncConnection(FileAccessHelper.GetLocalFilePath("manchego.db3"));
            TestDevice.Query(async repo =>
            {
                // As the server's data would mark C001.
                await db.ExecuteAsync("UPDATE Customers SET Dex = 1 WHERE CustomerCode = ?", "C001");
                return repo.SetMacAddress("AC3FA4000002");
            });
            var page = LineEntryTests.NewTransaction("C001", "Invoice");
            if (cases)
                LineEntryTests.AddLine(page, "200001", 2, "entryCaseQty");
            else
                LineEntryTests.AddLine(page, "200001", 2);
            var review = ReviewTests.OpenReview(page, "Review Invoice");

            DeviceScreen.Run(() => ((IMenuItemController)review.ToolbarItems.Single(t => t.Text == "Print Invoice")).Activate());
            TestDevice.Idle();
            TestDevice.Answer("Yes");                                  // print the transaction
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
            Assert.Contains("CUST_NUMBER C001\r\n", route);
            Assert.Contains("CUST_NAME \"Corner Deli\"", route);
            Assert.Contains("PRODUCT 200001\r\nUPC 099999000031", route);
        }

        [Fact]
        public void A_line_entered_in_cases_reaches_the_DEX_app_by_the_case()
        {
            PrintDexInvoice("Yes", cases: true);

            Assert.Contains("UPC 099999000031 099999000031 12\r\nDESC \"Swiss Cheese 8oz\"\r\nQUANT 2\r\nPRICE 35.88\r\nPACKTYPE CA", File.ReadAllText(RouteFile));
        }

        [Fact]
        public void Answering_No_to_Dex_Invoice_sends_nothing_to_the_DEX_app()
        {
            PrintDexInvoice("No");

            Assert.False(File.Exists(RouteFile));
            Assert.IsType<TransactionsPage>(TestDevice.Top);
        }
    }
}
