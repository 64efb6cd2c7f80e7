/*
 * Prints the pick sheet of the existing open order 90001 from the transactions list and checks the
 * text in the printer file. Tapping the order's row opens its options popup, and Print there
 * starts the confirmation prompts. Output goes to the storage file named after the value given to
 * SetMacAddress.
 */
using System.IO;
using System.Linq;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    /// <summary>Printing (#6): the order pick sheet.</summary>
    public class PickSheetTests
    {
        const string Mac = "AC3FA4000006";

        static string PrinterText() => File.ReadAllText(Path.Combine(TestDevice.DataFolder, "storage", Mac + ".txt"));

        [Fact]
        public void Printing_open_order_90001_from_its_row_prints_the_pick_sheet_with_its_lines()
        {
            TestDevice.StartOfDay();
            DeviceScreen.Run(() => App.ItemRepo.SetMacAddress(Mac));
            var list = Assert.IsType<TransactionsPage>(TestDevice.Top);
            // Tapping the row for reference 90001 opens the order options popup that is checked
            // next.
            DeviceScreen.Run(() => list.FindByName<SfListView>("transactionsListView").TapItem(list.viewModel.Transaction.Single(t => t.RefNo == "90001")));
            TestDevice.Idle();
            Finger.Tap(Assert.IsType<OrderOptionsPopupView>(TestDevice.Top), "Print");
            Assert.Equal("Would you like to print transaction?", DeviceScreen.Alert?.Message);
            TestDevice.Answer("Yes");
            // Keeps answering prompts until none are left, choosing Yes where offered and OK
            // otherwise, so the test does not depend on how many confirmations printing asks for.
            while (DeviceScreen.Alert != null)
                TestDevice.Answer(DeviceScreen.Alert.Buttons.Contains("Yes") ? "Yes" : "OK");

            var text = PrinterText();
            Assert.Contains("! U1 X 350 ORDER ", text);
            Assert.Contains("! U1 X 0 90001 ", text);
            // Each item line pairs a case count with an each count; the totals line sums them to 1
            // case and 6 each.
            Assert.Contains("! U1 X 0 100001 ! U1 X 100 Smoked Ham ! U1 X 450 1 ! U1 X 550 0 ", text);       // 1 case ordered
            Assert.Contains("! U1 X 0 200001 ! U1 X 100 Swiss Cheese 8oz ! U1 X 450 0 ! U1 X 550 6 ", text); // 6 each ordered
            Assert.Contains("Total Qty: ! U1 SETSP 0 ! U1 X 450 1 ! U1 X 550 6", text);
            // The printout is a pick sheet, so no invoice heading appears.
            Assert.DoesNotContain("INVOICE", text);
            Assert.IsType<TransactionsPage>(TestDevice.Top);
        }
    }
}
