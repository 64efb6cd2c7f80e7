using System;
using System.IO;
using System.Linq;
using System.Threading;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Views;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    public class SettingsTests
    {
        static SettingsView OpenSettings()
        {
            Finger.Navigate("//settings");
            return Assert.IsType<SettingsView>(TestDevice.Top);
        }

        static void TapSfButton(Page page, Func<string, bool> text)
        {
            // Clicks the first SfButton whose text passes the test. A null Text is passed as an
            // empty string, so the predicate never sees null.
            DeviceScreen.Run(() => Finger.All(page).OfType<SfButton>().First(b => text(b.Text ?? "")).SendClicked());
            TestDevice.Idle();
        }

        /// <summary>
        /// Reads the first settings row again on each access, so the three uses in one tuple below
        /// make three queries.
        /// </summary>
        static Control Control => TestDevice.Query(repo => repo.GetControlData())[0];

        [Fact]
        public void Saved_settings_are_stored_and_shown_again()
        {
            TestDevice.StartOfDay();
            var page = OpenSettings();
            DeviceScreen.Run(() =>
            {
                page.FindByName<Entry>("entryTruckCode").Text = "T02";
                // Every switch on the page is turned on, and the saved row is then expected to
                // have SignatureRequired and PrintLogo true.
                foreach (var toggle in Finger.All(page).OfType<Switch>())
                {
                    toggle.IsToggled = true;
                }
                // Index 1 is stored as "GRID", both in the settings row and in the orderView
                // application property.
                page.FindByName<Picker>("orderViewPicker").SelectedIndex = 1;
            });

            TapSfButton(page, t => t == "Save");

            Assert.Equal("Your settings have been saved.", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");
            // Saving returns to the Transactions page.
            Assert.IsType<TransactionsPage>(TestDevice.Top);
            var control = Control;
            Assert.Equal(("T02", true, true, "GRID"), (control.TruckCode, control.SignatureRequired, control.PrintLogo, control.OrderView));
            Assert.Equal("GRID", DeviceScreen.Run(() => Application.Current.Properties["orderView"]));
            page = OpenSettings();
            // The page is reopened to check that it shows the saved values again.
            Assert.Equal(("T02", 1), DeviceScreen.Run(() => (page.FindByName<Entry>("entryTruckCode").Text, page.FindByName<Picker>("orderViewPicker").SelectedIndex)));
        }

        [Fact]
        public void Saving_untouched_settings_keeps_the_item_view_and_the_printer()
        {
            TestDevice.StartOfDay();
            // The printer address is set before the page opens, so a save with no changes must
            // keep it.
            TestDevice.Query(repo => System.Threading.Tasks.Task.FromResult(repo.SetMacAddress("AC:3F:A4:00:00:01")));
            var page = OpenSettings();

            TapSfButton(page, t => t == "Save");
            TestDevice.Answer("OK");

            Assert.Equal(("T01", "ITEM", "AC:3F:A4:00:00:01"), (Control.TruckCode, Control.OrderView, Control.MacAddress));
        }

        [Fact]
        public void The_printer_chosen_on_the_print_page_receives_the_prints()
        {
            TestDevice.StartOfDay();
            Directory.CreateDirectory(Path.Combine(TestDevice.DataFolder, "storage"));
            // The print page lists these two addresses, one per line, from this file.
            File.WriteAllLines(Path.Combine(TestDevice.DataFolder, "storage", "bluetooth_printers.txt"), new[] { "AC:3F:A4:00:00:01", "AC:3F:A4:00:00:02" });
            var settings = OpenSettings();

            TapSfButton(settings, t => t == "Connect Printer");
            var printPage = Assert.IsType<PrintPage>(TestDevice.Top);
            var list = printPage.FindByName<ListView>("printerList");
            // Polls up to 100 times, 50 ms apart, about five seconds in all, until both printers
            // are listed.
            for (int i = 0; i < 100 && DeviceScreen.Run(() => list.ItemsSource.Cast<object>().Count()) < 2; i++)
            {
                Thread.Sleep(50);
            }
            // Row 1 is the second address, which should become the paired printer.
            DeviceScreen.Run(() => list.NotifyRowTapped(1, null));
            TestDevice.Idle();

            Assert.Equal("Paired to printer:\n\nAC:3F:A4:00:00:02", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");
            // After pairing, the same settings page instance is back on top.
            Assert.Same(settings, TestDevice.Top);
            Assert.Equal("AC:3F:A4:00:00:02", Control.MacAddress);
            Finger.Navigate("//reports");
            DeviceScreen.Run(() =>
            {
                var reports = (ReportsLandingPage)TestDevice.Top;
                // The last report in the list is expected to print the inventory status report to
                // the newly chosen printer's file.
                reports.FindByName<Syncfusion.ListView.XForms.SfListView>("ReportsListView").TapItem(reports.viewModel.Reports.Last());
            });
            TestDevice.Idle();
            // The output file is named after the second address, which shows the new choice is the
            // one used.
            Assert.Contains("INVENTORY STATUS REPORT", File.ReadAllText(Path.Combine(TestDevice.DataFolder, "storage", "AC:3F:A4:00:00:02.txt")));
        }

        static AdminLoginPopup OpenAdminLogin()
        {
            // Starts the day itself, so each admin test begins from a fresh device.
            TestDevice.StartOfDay();
            var settings = OpenSettings();
            TapSfButton(settings, t => t == "Admin");
            return Assert.IsType<AdminLoginPopup>(TestDevice.Top);
        }

        static void LogIn(AdminLoginPopup popup, string password)
        {
            DeviceScreen.Run(() =>
            {
                popup.FindByName<Entry>("entryPassword").Text = password;
                popup.FindByName<SfButton>("btnLogin").SendClicked();
            });
            TestDevice.Idle();
        }

        [Fact]
        public void The_admin_page_opens_with_the_servers_password_shows_the_settings_logs_and_reactivates()
        {
            LogIn(OpenAdminLogin(), "4321");

            var admin = Assert.IsType<AdminPage>(TestDevice.Top);
            var labels = DeviceScreen.Run(() => Finger.All(admin).OfType<Label>().Select(l => l.Text).ToList());
            Assert.Contains("demo", labels);
            Assert.Contains("A1", labels);
            // Choosing log entry 1 on the picker comes before the log file is read and checked for
            // a Transactions page entry.
            DeviceScreen.Run(() => admin.FindByName<Picker>("logPicker").SelectedIndex = 1);
            var log = File.ReadAllText(Path.Combine(TestDevice.DataFolder, "storage", "QUAVITEC", "logs", "log.json"));
            Assert.Contains("\"Page\":\"Transactions\"", log);

            TapSfButton(admin, t => t == "Re-activate");

            Assert.IsType<LoginPage>(TestDevice.Top);
            // Reactivation clears the settings row, the customers and the stored activation code,
            // and opens the login page.
            Assert.Empty(TestDevice.Query(repo => repo.GetControlData()));
            Assert.Empty(TestDevice.Query(repo => repo.GetAllCustomers()));
            Assert.Null(DeviceScreen.Run(() => Application.Current.Properties["activationCode"]));

            // Back from the login page, the admin page shows again with no popup to close.
            Finger.Do(() => admin.Navigation.PopAsync());
            // The admin page is still under the login page on the navigation stack.
            Assert.IsType<AdminPage>(TestDevice.Top);
        }

        [Fact]
        public void The_admin_page_stays_shut_when_the_server_gives_no_password_or_cannot_be_reached()
        {
            // A utility answer without a code, and an empty password field.
            var popup = OpenAdminLogin();
            // Set while the popup is open, so the login that follows uses this address.
            DeviceScreen.Run(() => Application.Current.Properties["utilityUrl"] = StandInServer.Url + "/api/settings");
            // A null password stands for an empty field.
            LogIn(popup, null);
            Finger.Answer("The password you entered is incorrect.\n\nPlease try again.", "OK");
            Assert.IsType<SettingsView>(TestDevice.Top);

            // No sign-in server at the token address.
            TapSfButton(TestDevice.Top, t => t == "Admin");
            popup = Assert.IsType<AdminLoginPopup>(TestDevice.Top);
            // Like utilityUrl above, this property is set before the login it should affect.
            DeviceScreen.Run(() => Application.Current.Properties["tokenUrl"] = "http://127.0.0.1:9/token");
            LogIn(popup, "4321");
            Finger.Answer("There was an error processing your request.", "OK");
            Assert.IsType<SettingsView>(TestDevice.Top);
        }

        [Fact]
        public void A_wrong_admin_password_is_refused()
        {
            LogIn(OpenAdminLogin(), "1234");

            Assert.StartsWith("The password you entered is incorrect.", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");
            Assert.IsType<SettingsView>(TestDevice.Top);
        }
    }
}
