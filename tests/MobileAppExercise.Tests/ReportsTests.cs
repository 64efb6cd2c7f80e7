/*
 * Tests for the Reports page, driven through its UI, with the printed output checked as text. Each
 * test starts the day with a printer address stored, taps a report row, answers any popup or
 * alert, then reads the file named after that address under the device's storage folder. The
 * open-order helper always goes through the date popup and the "Print Report?" confirmation, while
 * Inventory Status prints straight from the tap. Clearing the stored address shows that a report
 * with no printer gives an alert and writes nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    public class ReportsTests
    {
        /// <summary>
        /// The paired printer's address; it also names the file the printed output is read from.
        /// </summary>
        const string Printer = "AC:3F:A4:10:20:30";

        static string PrinterFile => Path.Combine(TestDevice.DataFolder, "storage", Printer + ".txt");

        /// <summary>
        /// Gives an empty string when nothing has printed yet, so DoesNotContain checks hold before
        /// the first print. Each access reads the file again.
        /// </summary>
        static string Printed => File.Exists(PrinterFile) ? File.ReadAllText(PrinterFile) : "";

        static void StartOfDayWithPrinter(string mac = Printer)
        {
            TestDevice.StartOfDay();
            // SetMacAddress's result is wrapped in a finished task because Query takes a delegate
            // that returns a task.
            TestDevice.Query(repo => Task.FromResult(repo.SetMacAddress(mac)));
        }

        /// <summary>Taps the report's row on the Reports page.</summary>
        static void TapReport(string name)
        {
            Finger.Navigate("//reports");
            var page = Assert.IsType<ReportsLandingPage>(TestDevice.Top);
            DeviceScreen.Run(() =>
            {
                // First throws if no report has this exact name, which fails the test at the tap
                // rather than later.
                var report = page.viewModel.Reports.First(r => r.ReportName == name);
                page.FindByName<SfListView>("ReportsListView").TapItem(report);
            });
            // Lets the tap's navigation settle before callers look at TestDevice.Top.
            TestDevice.Idle();
        }

        static void PrintOpenOrders(string name, string start, string end)
        {
            TapReport(name);
            var popup = Assert.IsType<RptOptionsPopup>(TestDevice.Top);
            DeviceScreen.Run(() =>
            {
                popup.FindByName<DatePicker>("StartDate").Date = DateTime.Parse(start);
                popup.FindByName<DatePicker>("EndDate").Date = DateTime.Parse(end);
            });
            Finger.Click(popup, "Print");
            // The null-conditional turns a missing alert into an Equal failure instead of a
            // NullReferenceException.
            Assert.Equal("Print Report?", DeviceScreen.Alert?.Message);
            TestDevice.Answer("Yes");
            Assert.IsType<ReportsLandingPage>(TestDevice.Top);
        }

        [Fact]
        public void Open_orders_print_by_item_and_by_customer_for_the_chosen_ship_dates()
        {
            StartOfDayWithPrinter();

            PrintOpenOrders("Open Orders by Item", "2024-05-01", "2024-05-31");
            PrintOpenOrders("Open Orders by Customer", "2024-05-01", "2024-05-31");

            // Read once, because each use of Printed reads the file again.
            var printed = Printed;
            Assert.Contains("OPEN ORDER REPORT", printed);
            Assert.Contains("Date Range : 2024-05-01 - 2024-05-31", printed);
            // Both reports are checked in one read, so the test expects the file to hold the
            // by-item and by-customer layouts together.
            Assert.Contains("! U1 X 0 100001  ! U1 X 120 Smoked Ham", printed);
            // Descriptions are cut to ten characters, as "Corner Del" here and "Swiss Chee" below
            // show.
            Assert.Contains("! U1 X 0 90001 ! U1 X 100 C001 ! U1 X 250 Corner Del ! U1 X 450 05/06/2024 ! U1 X 600 1 ! U1 X 700 0", printed);
            Assert.Contains("! U1 X 0 C001  ! U1 X 120 Corner Deli", printed);
            Assert.Contains("! U1 X 0 90001 ! U1 X 100 200001 ! U1 X 250 Swiss Chee ! U1 X 450 05/06/2024 ! U1 X 600 0 ! U1 X 700 6", printed);
        }

        [Fact]
        public void Orders_shipping_outside_the_range_are_left_off_and_without_a_printer_nothing_prints()
        {
            StartOfDayWithPrinter();
            // The range starts after the ship date that order 90001 prints with in the test above,
            // so 90001 must not appear.
            PrintOpenOrders("Open Orders by Item", "2024-05-07", "2024-05-31");
            Assert.Contains("Date Range : 2024-05-07 - 2024-05-31", Printed);
            Assert.DoesNotContain("90001", Printed);

            // An empty address stands for no printer.
            TestDevice.Query(repo => Task.FromResult(repo.SetMacAddress("")));
            TapReport("Inventory Status");

            Assert.StartsWith("You are not connected to a printer.", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");
            // The file still holds the open order report from above, so only the inventory title
            // is checked.
            Assert.DoesNotContain("INVENTORY STATUS REPORT", Printed);
        }

        [Fact]
        public void Inventory_status_prints_every_item_at_once_with_the_truck_stock()
        {
            StartOfDayWithPrinter();
            // The 40 and 20 passed here come back as the last two columns of the Swiss Cheese row
            // below.
            TestDevice.Query(repo => repo.UpdateTruckItem(3, 40, 20));     // as a printed invoice leaves the truck

            TapReport("Inventory Status");

            // No alert, so Inventory Status printed without a confirmation.
            Assert.Null(DeviceScreen.Alert);
            var printed = Printed;
            Assert.Contains("INVENTORY STATUS REPORT", printed);
            Assert.Contains("! U1 X 0 100001 ! U1 X 100 Smoked Ham ! U1 X 450 2 ! U1 X 550 10 ! U1 X 650 20 ! U1 X 750 200", printed);
            Assert.Contains("! U1 X 0 100002 ! U1 X 100 Roast Turkey Breast ! U1 X 450 2 ! U1 X 550 8 ! U1 X 650 16 ! U1 X 750 128", printed);
            Assert.Contains("! U1 X 0 200001 ! U1 X 100 Swiss Cheese 8oz ! U1 X 450 12 ! U1 X 550 0.5 ! U1 X 650 40 ! U1 X 750 20", printed);
            // Three items, matching the three rows checked above.
            Assert.Contains("Total Items: ! U1 SETSP 1 ! U1 X 600 3", printed);
        }
    }
}
