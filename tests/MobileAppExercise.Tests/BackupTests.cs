/*
 * Tests restoring a backup from the Sync page's backup popup. OpenBackupsAfterANewInvoice starts
 * the day, writes invoice 100001 after that backup, then opens the popup from Sync and returns it.
 * One test restores the first listed backup, confirms, and expects the invoice gone. The other
 * expects an alert when nothing is selected, and no change after answering No.
 */
using System.Linq;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// Start of day (the transactions page backs the data up as it appears), then an invoice
        /// written after that backup, then the backup list from the Sync page.
        /// </summary>
        static BackupSelectionPopup OpenBackupsAfterANewInvoice()
        {
            TestDevice.StartOfDay();
            // Written after the start-of-day backup, so a restore must remove this invoice.
            TestDevice.Query(repo => repo.InsertSlsHdrAsync(new SlsHdr { RefNo = "100001", Type = "I", CustomerId = 1 }));
            Finger.Navigate("//sync");
            var sync = (SyncViewModel)Assert.IsType<Sync>(TestDevice.Top).BindingContext;
            TestDevice.Until(() => sync.StartDayEnabled);
            // The command runs on the UI thread; Idle then lets its work finish opening the popup.
            DeviceScreen.Run(() => sync.RestoreDataCommand.Execute(null));
            TestDevice.Idle();
            return Assert.IsType<BackupSelectionPopup>(TestDevice.Top);
        }

        [Fact]
        public void Restoring_the_chosen_backup_replaces_the_data_with_the_backed_up_data()
        {
            var popup = OpenBackupsAfterANewInvoice();
            var newest = Finger.Find<SfRadioButton>(popup);
            // A backup name is manchego_, eight digits, an underscore, six digits and .db3.
            Assert.Matches(@"^manchego_\d{8}_\d{6}\.db3$", newest.Text);

            DeviceScreen.Run(() => newest.SendClicked());
            Finger.Click(popup, "Restore Data");
            TestDevice.Answer("Yes");

            // The alert names the restored backup file.
            Assert.Equal("Data restored from " + newest.Text + ".", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");
            Assert.IsType<Sync>(TestDevice.Top);
            // Invoice 100001 is gone, while invoice 90001 and the three customers remain.
            Assert.Empty(TestDevice.Query(repo => repo.GetSlsHdrId("100001")));
            Assert.Single(TestDevice.Query(repo => repo.GetSlsHdrId("90001")));
            Assert.Equal(3, TestDevice.Query(repo => repo.GetAllCustomers()).Count);
        }

        [Fact]
        public void Restore_needs_a_chosen_backup_and_a_yes_before_it_replaces_anything()
        {
            var popup = OpenBackupsAfterANewInvoice();

            // With no backup selected, Restore Data only shows this alert.
            Finger.Click(popup, "Restore Data");
            Assert.Equal("Please select a backup.", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");
            DeviceScreen.Run(() => Finger.Find<SfRadioButton>(popup).SendClicked());
            Finger.Click(popup, "Restore Data");
            TestDevice.Answer("No");

            // Answering No leaves the popup open and the new invoice in place.
            Assert.Same(popup, TestDevice.Top);
            Assert.Single(TestDevice.Query(repo => repo.GetSlsHdrId("100001")));
        }
    }
}
