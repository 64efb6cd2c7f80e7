/*
 * Tests for the transaction review page and for scanning on the line entry page, using
 * LineEntryTests to open a transaction and add lines. Each test acts on the pages through toolbar
 * items, list gestures, buttons and popups, and answers the alerts in the order they appear.
 * Results are checked through the repository's stored lines or the list's displayed rows. Invoices
 * store the entered quantity as picked, while orders store it as ordered until the order is
 * picked, when the ordered quantity stays and the picked one sits beside it. Scans are simulated
 * as the broadcast the scanner receiver listens for.
 */
using System.Linq;
using MobileAppExercise.Models;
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
        /// <summary>
        /// Finds the toolbar item by its exact text and activates it through IMenuItemController,
        /// as a tap would. Single throws unless exactly one item matches, and the caller gets the
        /// review page that ends up on top.
        /// </summary>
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
            // The header id is taken before the review, so the lines can be queried after the
            // delete.
            int id = page.viewModel.SlshdrId;

            var review = OpenReview(page, "Review Invoice");
            DeviceScreen.Run(() =>
            {
                var lv = review.FindByName<SfListView>("listView");
                // Single holds because exactly one line was added.
                lv.SwipeItem(((System.Collections.IEnumerable)lv.ItemsSource).Cast<object>().Single());
            });
            TestDevice.Idle();
            // Deleting takes two alerts, a confirmation and then a report of the deletion,
            // answered in that order.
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

            // An unknown code is refused with an alert and adds no line.
            Scan("999999999999");
            Assert.Equal("No item found for barcode 999999999999.", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");

            Scan("012345678929");                                // 200001's UPC
            DeviceScreen.Run(() =>
            {
                // SendCompleted raises the entry's Completed event as if the entry was finished
                // from the keyboard, which stores the line.
                var pc = page.FindByName<Entry>("entryPcQty");
                pc.Text = "4";
                ((IEntryController)pc).SendCompleted();
            });
            TestDevice.Idle();

            var line = Assert.Single(TestDevice.Query(repo => repo.GetSlsLinAsync(page.viewModel.SlshdrId)));
            Assert.Equal("200001", line.ItemCode);
            // On an invoice the entered quantity is stored as PickQty.
            Assert.Equal(4, line.PickQty);
        }

        /// <summary>
        /// Pages are read inside DeviceScreen.Run, as the tests do for every page access.
        /// </summary>
        static SfListView Lines(ReviewPage review, string name) => DeviceScreen.Run(() => review.FindByName<SfListView>(name));

        /// <summary>
        /// Reads DisplayItems, the rows as the list shows them. Single throws if the code is
        /// missing or appears twice.
        /// </summary>
        static SlsLin Row(SfListView list, string itemCode) =>
            DeviceScreen.Run(() => list.DataSource.DisplayItems.OfType<SlsLin>().Single(l => l.ItemCode == itemCode));

        [Fact]
        public void A_line_tapped_on_review_opens_for_edit_and_an_order_keeps_the_new_quantity_as_ordered()
        {
            TestDevice.StartOfDay();
            var page = LineEntryTests.NewTransaction("C001", "Order");
            LineEntryTests.AddLine(page, "200001", 3);
            var review = OpenReview(page, "Review Order");

            Finger.Do(() => Lines(review, "ordersListView").TapItem(Row(Lines(review, "ordersListView"), "200001")));
            var edit = Assert.IsType<LineItemPage>(TestDevice.Top);
            // Editing opens a new line entry page rather than returning to the first one.
            Assert.NotSame(page, edit);
            Assert.Equal(3, edit.viewModel.PcQty);
            Finger.Type(edit, "entryPcQty", "5", true);

            var line = Assert.Single(TestDevice.Query(repo => repo.GetSlsLinAsync(page.viewModel.SlshdrId)));
            // On an order the new quantity goes to OrdQty and PickQty stays 0.
            Assert.Equal((5, 0), (line.OrdQty, line.PickQty));
        }

        [Fact]
        public void Lines_held_on_review_are_deleted_together()
        {
            TestDevice.StartOfDay();
            var page = LineEntryTests.NewTransaction("C001", "Invoice");
            LineEntryTests.AddLine(page, "200001", 3);
            LineEntryTests.AddLine(page, "100002", 2);
            var review = OpenReview(page, "Review Invoice");
            var list = Lines(review, "listView");

            Finger.Do(() => list.HoldItem(Row(list, "200001")));
            Finger.Do(() => list.HoldItem(Row(list, "100002")));
            // Both held lines are deleted by one button press, and the message counts them: 2.
            Finger.Do(() => ((IButtonController)review.FindByName<Button>("btnDelete")).SendClicked());
            TestDevice.Answer("Yes");
            Assert.Equal("2 item(s) were deleted.", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");
            Assert.Empty(TestDevice.Query(repo => repo.GetSlsLinAsync(page.viewModel.SlshdrId)));
        }

        [Fact]
        public void The_sort_popup_orders_the_review_lines()
        {
            TestDevice.StartOfDay();
            var page = LineEntryTests.NewTransaction("C001", "Invoice");
            LineEntryTests.AddLine(page, "100002", 1);
            LineEntryTests.AddLine(page, "200001", 3);
            var review = OpenReview(page, "Review Invoice");

            Finger.Do(() => ((IButtonController)Finger.Find<ImageButton>(review)).SendClicked());
            // The image button on the review page opens the sort popup.
            var sort = Assert.IsType<PopupViews.SortPopup>(TestDevice.Top);
            Finger.Do(() =>
            {
                sort.FindByName<Syncfusion.XForms.Buttons.SfSegmentedControl>("sort").SelectedIndex = 1;
                var fields = sort.FindByName<ListView>("sortListView");
                fields.SelectedItem = fields.ItemsSource.Cast<Sort>().Single(f => f.SortBy == "ItemDisplay");
                // Tapping row 1 applies the chosen field and direction.
                fields.NotifyRowTapped(1, null);
            });
            var shown = DeviceScreen.Run(() => Lines(review, "listView").DataSource.DisplayItems.OfType<SlsLin>().Select(l => l.ItemCode).ToList());
            // The lines were added 100002 first, so the asserted order is not the order they were
            // entered in.
            Assert.Equal(new[] { "200001", "100002" }, shown);
        }

        [Fact]
        public void Picking_an_order_keeps_the_shipped_quantity_beside_the_ordered_one_and_flags_the_line()
        {
            TestDevice.StartOfDay();
            var page = LineEntryTests.NewTransaction("C001", "Order");
            LineEntryTests.AddLine(page, "200001", 3);
            // Picking opens a new line entry page for the same header.
            Finger.Toolbar(page, "Pick Order");
            var picking = Assert.IsType<LineItemPage>(TestDevice.Top);
            Assert.NotSame(page, picking);
            var review = OpenReview(picking, "Review Order");

            Finger.Do(() => Lines(review, "ordersListView").TapItem(Row(Lines(review, "ordersListView"), "200001")));
            Finger.Type(Assert.IsType<LineItemPage>(TestDevice.Top), "entryPcQty", "2", true);

            var line = Assert.Single(TestDevice.Query(repo => repo.GetSlsLinAsync(page.viewModel.SlshdrId)));
            // Picking keeps the ordered 3, stores the picked 2 beside it and sets PickFlag to "Y".
            Assert.Equal((3, 2, "Y"), (line.OrdQty, line.PickQty, line.PickFlag));
        }

        /// <summary>The broadcast DataWedge sends on a scan, which the head's Scanner_Android receives.</summary>
        static void Scan(string barcode)
        {
            DeviceScreen.Run(() =>
            {
                // The action and extra names come from Scanner_Android, so the test sends the same
                // broadcast the receiver registers for.
                var intent = new Android.Content.Intent(MobileAppExercise.Droid.Scanner_Android.ScanAction);
                intent.PutExtra(MobileAppExercise.Droid.Scanner_Android.DataExtra, barcode);
                Android.App.Application.Context.SendBroadcast(intent);
            });
            System.Threading.Thread.Sleep(300);                   // the page debounces scans by 100 ms
            TestDevice.Idle();
        }
    }
}
