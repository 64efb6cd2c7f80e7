using System;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Linq;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    public class EndOfDayTests
    {
        /// <summary>A printed cash payment of $40 and one truck inventory transaction, as the day leaves them.</summary>
        static void TheDaysWork()
        {
            TestDevice.Query(async repo =>
            {
                // Dates are stored as yyyy-MM-dd text, and the day's rows carry today's date.
                var today = DateTime.Today.ToString("yyyy-MM-dd");
                await repo.InsertSlsHdrAsync(new SlsHdr { RefNo = "100001", Type = "P", CustomerId = 1, PrtFlag = "Y", ShipDate = today });
                // The header id comes from the database by its RefNo, since the insert does not
                // hand it back.
                var payment = (await repo.GetSlsHdrId("100001"))[0];
                await repo.InsertSlsPay(new SlsPay(payment.SlsHdrId, 1, "C", 40, "", 0, "$40.00"));
                return await repo.InsertInventoryTransactionAsync(new InvTrx { ItemId = 1, TruckRteWhseId = 3, Type = "A", Qty = 2, TrxDate = today });
            });
        }

        /// <summary>
        /// Reads the header twice over: GetSlsHdrId finds the id by RefNo, and GetSlsHdrById
        /// returns the full row with its Locked flag.
        /// </summary>
        static SlsHdr Header(string refNo) => TestDevice.Query(async repo => (await repo.GetSlsHdrById((await repo.GetSlsHdrId(refNo))[0].SlsHdrId))[0]);

        static SyncViewModel OpenSync()
        {
            Finger.Navigate("//sync");
            var sync = (SyncViewModel)Assert.IsType<Sync>(TestDevice.Top).BindingContext;
            // End of Day is only tapped once the view model enables it.
            TestDevice.Until(() => sync.EndDayEnabled);
            return sync;
        }

        [Fact]
        public void End_of_day_counts_the_cash_uploads_the_day_locks_printed_transactions_and_clears_inventory()
        {
            TestDevice.StartOfDay();
            TheDaysWork();
            var sync = OpenSync();
            // Counted before End of Day, so the +1 check below holds whatever earlier tests
            // uploaded.
            int transactionUploads = Finger.Uploads("transactions").Count;

            DeviceScreen.Run(() => sync.EndDayCommand.Execute(null));
            TestDevice.Idle();
            var popup = Assert.IsType<EndOfDayPopup>(TestDevice.Top);
            // The expected cash is the $40 cash payment from TheDaysWork.
            Assert.Equal(40, sync.Expected);
            Finger.Type(Finger.Labelled<Entry>(popup, "$ 100's"), "1");
            Finger.Type(Finger.Labelled<Entry>(popup, "$ Coin"), "0.25");
            // One $100 note plus 0.25 in coin gives the total 100.25.
            Assert.Equal("100.25", DeviceScreen.Run(() => Finger.Labelled<Entry>(popup, "Total").Text));
            Finger.Click(popup, "OK");

            Assert.Equal("End of Day complete.", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");
            Assert.IsType<TransactionsPage>(TestDevice.Top);
            var sent = Finger.Uploads("transactions");
            Assert.Equal(transactionUploads + 1, sent.Count);
            Assert.Contains("\"RefNo\":\"100001\"", sent.Last());
            Assert.Contains("\"RefNo\":\"90001\"", sent.Last());
            // The inventory and settings uploads are indented JSON, unlike the compact transaction
            // body.
            Assert.Contains("\"ItemId\": 1", Finger.Uploads("inventoryTrx").Last());
            Assert.Contains("\"TruckCode\": \"T01\"", Finger.Uploads("settings").Last());
            // AppVersion must hold only digits and dots.
            Assert.Matches(@"^[0-9.]+$", JsonNode.Parse(Finger.Uploads("settings").Last())["AppVersion"].GetValue<string>());
            // The printed header is locked once End of Day has run.
            Assert.Equal(1, Header("100001").Locked);
            // The inventory lines are cleared from the device.
            Assert.Empty(TestDevice.Query(repo => repo.GetAllInventory()));
            Assert.Equal("End of Day", TestDevice.Query(repo => repo.GetControlData())[0].LastSyncOperation);
            Assert.Equal("", DeviceScreen.Run(() => sync.page.FindByName<Label>("lblStatus").Text));
        }

        [Fact]
        public void End_of_day_on_a_device_that_writes_a_decimal_comma_still_sends_numbers_with_a_point()
        {
            TestDevice.StartOfDay();
            // A weighed receive line whose cost and weight have fractions, so a comma would show
            // in the upload.
            TestDevice.Query(repo => repo.InsertInventoryTransactionAsync(new InvTrx { ItemId = 1, TruckRteWhseId = 3, Type = "R", Qty = 2, Cost = 3.5, Weight = 21.5, CW = "Y", PUM = "LB", TrxDate = DateTime.Today.ToString("yyyy-MM-dd") }));
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            try
            {
                EndOfDay();
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("en-US");
            }

            // The upload is a JSON array, and [0] is its only line.
            var line = JsonNode.Parse(Finger.Uploads("inventoryTrx").Last())[0];
            // Parsing as JSON numbers fails the test if the values were written with a comma.
            Assert.Equal((3.5, 21.5), (line["Cost"].GetValue<double>(), line["Weight"].GetValue<double>()));
        }

        /// <summary>Taps End of Day on the Sync page, which opens the cash count.</summary>
        static SyncViewModel OpenEndOfDay()
        {
            var sync = OpenSync();
            DeviceScreen.Run(() => sync.EndDayCommand.Execute(null));
            TestDevice.Idle();
            return sync;
        }

        /// <summary>End of Day from the Sync page, its count confirmed as it stands.</summary>
        internal static SyncViewModel EndOfDay()
        {
            var sync = OpenEndOfDay();
            Finger.Click(Assert.IsType<EndOfDayPopup>(TestDevice.Top), "OK");
            Finger.Answer("End of Day complete.", "OK");
            return sync;
        }

        [Fact]
        public void The_cash_expected_at_a_second_end_of_day_is_only_what_was_taken_since_the_first()
        {
            TestDevice.StartOfDay();
            TheDaysWork();
            EndOfDay();
            TestDevice.Query(async repo =>
            {
                await repo.InsertSlsHdrAsync(new SlsHdr { RefNo = "100002", Type = "P", CustomerId = 3, PrtFlag = "Y", ShipDate = DateTime.Today.ToString("yyyy-MM-dd") });
                // A check payment ("K") of $25 taken after the first End of Day.
                return await repo.InsertSlsPay(new SlsPay((await repo.GetSlsHdrId("100002"))[0].SlsHdrId, 1, "K", 25, "1001", 0, "$25.00"));
            });

            var sync = OpenEndOfDay();

            // The $40 from before the first End of Day is left out; the $25 check counts toward
            // both Expected and Checks.
            Assert.Equal((25, 25), (sync.Expected, sync.Checks));
        }

        [Fact]
        public void End_of_day_that_cannot_reach_the_server_says_so_and_keeps_the_days_rows()
        {
            TestDevice.StartOfDay();
            TheDaysWork();
            var sync = OpenSync();
            DeviceScreen.Run(() => Application.Current.Properties["baseUrl"] = "http://127.0.0.1:9/api/");

            DeviceScreen.Run(() => sync.EndDayCommand.Execute(null));
            TestDevice.Idle();
            // OK on the cash count popup starts the uploads.
            Finger.Click(TestDevice.Top, "OK");

            Assert.StartsWith("There was an error during End of Day.", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");
            Assert.IsType<Sync>(TestDevice.Top);
            // After the failed End of Day the header stays unlocked and the inventory line stays
            // on the device.
            Assert.Equal(0, Header("100001").Locked);
            Assert.Single(TestDevice.Query(repo => repo.GetAllInventory()));
        }
    }
}
