using System.Linq;
using MobileAppExercise.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    /// <summary>The review page of a transaction (#5), opened from the line entry toolbar.</summary>
    public class ReviewTests
    {
        internal static ReviewPage OpenReview(LineItemPage page, string text)
        {
            DeviceScreen.Run(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == text)).Activate());
            TestDevice.Idle();
            return Assert.IsType<ReviewPage>(TestDevice.Top);
        }

        [Fact]
        public void A_line_swiped_away_on_review_is_deleted_and_exit_returns_to_the_list()
        {
            TestDevice.StartOfDay();
            var page = LineEntryTests.NewTransaction("C001", "Invoice");
            LineEntryTests.AddLine(page, "200001", 3);
            int id = page.viewModel.SlshdrId;

            var review = OpenReview(page, "Review Invoice");
            DeviceScreen.Run(() =>
            {
                var lv = review.FindByName<SfListView>("listView");
                lv.SwipeItem(((System.Collections.IEnumerable)lv.ItemsSource).Cast<object>().Single());
            });
            TestDevice.Idle();
            Assert.StartsWith("Are you sure you want to delete", DeviceScreen.Alert?.Message);
            TestDevice.Answer("Yes");
            Assert.Contains("was deleted", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");

            Assert.Empty(TestDevice.Query(repo => repo.GetSlsLinAsync(id)));
            DeviceScreen.Run(() => ((IMenuItemController)review.ToolbarItems.Single(t => t.Text == "Exit Invoice")).Activate());
            TestDevice.Idle();
            Assert.IsType<TransactionsPage>(TestDevice.Top);
        }
    
        [Fact]
        public void A_scanned_barcode_picks_its_item_for_the_next_line_and_an_unknown_one_is_refused()
        {
            TestDevice.StartOfDay();
            var page = LineEntryTests.NewTransaction("C001", "Invoice");

            Scan("999999999999");
            Assert.Equal("No item found for barcode 999999999999.", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");

            Scan("012345678929");                                // 200001's UPC
            DeviceScreen.Run(() =>
            {
                var pc = page.FindByName<Entry>("entryPcQty");
                pc.Text = "4";
                ((IEntryController)pc).SendCompleted();
            });
            TestDevice.Idle();

            var line = Assert.Single(TestDevice.Query(repo => repo.GetSlsLinAsync(page.viewModel.SlshdrId)));
            Assert.Equal("200001", line.ItemCode);
            Assert.Equal(4, line.PickQty);
        }

        /// <summary>The broadcast DataWedge sends on a scan, which the head's Scanner_Android receives.</summary>
        static void Scan(string barcode)
        {
            DeviceScreen.Run(() =>
            {
                var intent = new Android.Content.Intent(MobileAppExercise.Droid.Scanner_Android.ScanAction);
                intent.PutExtra(MobileAppExercise.Droid.Scanner_Android.DataExtra, barcode);
                Android.App.Application.Context.SendBroadcast(intent);
            });
            System.Threading.Thread.Sleep(300);                   // the page debounces scans by 100 ms
            TestDevice.Idle();
        }
    }
}
