/*
 * Enters payments for one customer on the payment page and checks the saved payment rows, the
 * customer balance, the header balance and the receipt. NewPayment takes each test from Start of
 * Day to a fresh payment page. Id finds the single payment header, and Pays and Header read its
 * rows and the header itself back from the repository. Unqualified helpers such as Type, Tap,
 * Click, Toolbar, Balance and ConnectPrinter come from the statically imported Finger.
 */
using System.IO;
using System.Linq;
using MobileAppExercise.PopupViews;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xunit;
using static MobileAppExercise.Tests.Finger;

namespace MobileAppExercise.Tests
{
    public class PaymentsTests
    {
        /// <summary>Start of Day, then a new Payment for Corner Deli (balance 125.50) up to the payment page.</summary>
        static PaymentPage NewPayment()
        {
            TestDevice.StartOfDay();
            var header = NewTransaction("Payment", "Corner Deli");
            // The confirm button is clicked by its current text, whatever its label is.
            Click(header, header.FindByName<Button>("btnConfirm").Text);
            return Assert.IsType<PaymentPage>(TestDevice.Top);
        }

        /// <summary>
        /// Single: exactly one payment header must exist after NewPayment, and its id ties the
        /// payment rows to the header.
        /// </summary>
        static int Id() => TestDevice.Query(repo => repo.GetAllPayments()).Single().SlsHdrId;

        static System.Collections.Generic.List<Models.SlsPay> Pays()
        {
            var id = Id();
            return TestDevice.Query(repo => repo.GetSlsPayBySlshdrId(id));
        }

        static Models.SlsHdr Header()
        {
            var id = Id();
            return TestDevice.Query(repo => repo.GetSlsHdrById(id))[0];
        }

        static void PayType(PaymentPage page, string type)
        {
            Tap(page, "Payment Type");
            var popup = Assert.IsType<PaymentTypePopupView>(TestDevice.Top);
            Do(() =>
            {
                var list = popup.FindByName<ListView>("paymentTypeListView");
                // Takes the first payment type whose Type matches.
                list.SelectedItem = list.ItemsSource.Cast<Models.PaymentType>().First(t => t.Type == type);
            });
        }

        [Fact]
        public void Cash_and_check_payments_lower_the_balance_print_a_receipt_and_exit_to_the_list()
        {
            var page = NewPayment();
            var vm = page.viewModel;
            Assert.Equal("Balance: $125.50", vm.CustomerBalanceDisplay);

            // 20.00 with enter saves a cash row; the next amount is saved as a check because CHECK
            // and a check number are set first.
            Type(page, "payAmount", "20.00", enter: true);
            PayType(page, "CHECK");
            Type(page, "checkNum", "1234");
            Type(page, "payAmount", "30.25", enter: true);

            var pays = Pays();
            // The customer is left with 125.50 − 20.00 − 30.25 = 75.25, while the header balance
            // holds the 50.25 paid.
            Assert.Equal(new[] { ("C", 20.0, 0), ("K", 30.25, 1234) }, pays.Select(p => (p.PayType, p.PayAmt, p.CheckNum)));
            Assert.Equal(75.25, Balance(1), 2);
            Assert.Equal("Balance: $75.25", vm.CustomerBalanceDisplay);
            Assert.Equal(50.25, Header().TrxBalance, 2);

            // ConnectPrinter gives the path of the file that the receipt is read from after
            // printing.
            var printer = ConnectPrinter();
            Toolbar(page, "Print Payment");
            TestDevice.Answer("Yes");
            Assert.Equal("Payment printed.", Xamarin.Forms.Platform.Android.DeviceScreen.Alert.Message);
            TestDevice.Answer("OK");
            Assert.Equal("Y", Header().PrtFlag);
            var receipt = File.ReadAllText(printer);
            Assert.Contains("PAYMENT", receipt);
            // The receipt line names the check and its number, 1234.
            Assert.Contains("CHECK ! U1 X 200 1234", receipt);
            Assert.Contains("30.25", receipt);
            Assert.IsType<TransactionsPage>(TestDevice.Top);
            Assert.Contains(((TransactionsPage)TestDevice.Top).viewModel.Transaction, t => t.Type == "P");
        }

        [Fact]
        public void Changing_the_sign_and_deleting_a_payment_give_the_balance_back_and_exit_leaves()
        {
            var page = NewPayment();
            // The amount is typed without enter and its sign flipped before Completed, so one row
            // of −40 is saved and the balance rises to 125.50 + 40 = 165.50.
            Type(page, "payAmount", "40", enter: false);
            Click(page, "+/-");
            Do(() => ((IEntryController)page.FindByName<Entry>("payAmount")).SendCompleted());
            Assert.Equal(-40, Pays().Single().PayAmt);
            Assert.Equal(165.5, Balance(1), 2);

            // A second payment of 15 brings the balance to 150.50.
            Type(page, "payAmount", "15", enter: true);
            Assert.Equal(150.5, Balance(1), 2);
            // Swiping row 2 and confirming deletes the 15 payment, as the remaining −40 row shows;
            // the balance returns to 165.50 and the header holds −40.
            Do(() => page.FindByName<SfDataGrid>("slsPayGrid").SwipeRow(2));
            TestDevice.Answer("Yes");
            TestDevice.Answer("OK");
            Assert.Equal(-40, Pays().Single().PayAmt);
            Assert.Equal(165.5, Balance(1), 2);
            Assert.Equal(-40, Header().TrxBalance);

            Toolbar(page, "Exit");
            Assert.IsType<TransactionsPage>(TestDevice.Top);
        }
    }
}
