/*
 * Covers the truck inventory screens: entering receive, adjustment, count and transfer lines,
 * reviewing and editing them, and posting them to the truck's quantities. Lines are entered by
 * item code, by a scanner broadcast or by picking from the items popup, after a type has been
 * chosen through the type popup. Some tests write lines directly with Add and go straight to
 * review or posting. Checks read the inventory table in insertion order and the truck's on-hand
 * quantity per item. Posting goes through an adjustments popup when counts exist, then the print
 * sequence popup, a confirmation and the printed journal.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using MobileAppExercise.Droid;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Pages;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    public class InventoryTests
    {
        /// <summary>
        /// Returns whatever is on top after the tap, which may be a popup or an alert's page rather
        /// than the next page.
        /// </summary>
        static Page OpenFromLanding(string button)
        {
            Finger.Navigate("//InventoryLandingPage");
            Finger.SfClick(TestDevice.Top, button);
            return TestDevice.Top;
        }

        /// <summary>Taps the type frame and picks the type; Receive asks for the delivery number.</summary>
        static void ChooseType(Page page, string type, string deliveryNumber = null)
        {
            // The type frame is the first Frame that has a gesture recognizer.
            Finger.Tap(Finger.All(page).OfType<Frame>().First(f => f.GestureRecognizers.Count > 0));
            var popup = Assert.IsAssignableFrom<PopupPage>(TestDevice.Top);
            Finger.Do(() =>
            {
                var list = Finger.Find<ListView>(popup);
                // The type is picked by its code field, and the popup closes on selection.
                list.SelectedItem = list.ItemsSource.Cast<InventoryTransaction>().First(t => t.Type == type);
            });
            if (deliveryNumber != null)
            {
                // Receive asks for the delivery number through a prompt alert, which is answered
                // with the number as text.
                Assert.Equal("Delivery Number", DeviceScreen.Alert?.Title);
                DeviceScreen.Alert.Answer("OK", deliveryNumber);
                TestDevice.Idle();
            }
            // The type popup must be gone before the entries are typed into.
            Assert.Same(page, TestDevice.Top);
        }

        static Entry Entry(Page page, string name) => DeviceScreen.Run(() => page.FindByName<Entry>(name));

        /// <summary>
        /// Sends the same broadcast the Android scanner does, carrying the barcode as the data
        /// extra.
        /// </summary>
        static void Scan(string barcode) => Finger.Do(() =>
        {
            var intent = new Intent(Scanner_Android.ScanAction);
            intent.PutExtra(Scanner_Android.DataExtra, barcode);
            Android.App.Application.Context.SendBroadcast(intent);
        });

        /// <summary>
        /// Ordered by id, which is the order the lines were saved in.
        /// </summary>
        static InvTrx[] Lines() => TestDevice.Query(repo => repo.GetAllInventory()).OrderBy(l => l.InvTrxId).ToArray();

        /// <summary>
        /// The truck's quantity on hand of the item, in pieces.
        /// </summary>
        static int Qoh(int itemId) => TestDevice.Query(repo => repo.GetTruckItemData(itemId))[0].totQoh;

        /// <summary>
        /// Writes an unposted line straight to the database, bypassing the entry page.
        /// </summary>
        static void Add(string type, int itemId, int cases, int pieces) => TestDevice.Query(repo => repo.InsertInventoryTransactionAsync(new InvTrx
        {
            ItemId = itemId, Type = type, CaseQty = cases, Qty = pieces, TruckRteWhseId = 3, TrxDate = DateTime.Now.ToString("yyyy-MM-dd"), Posted = 0,
        }));

        [Fact]
        public void Receive_adjustment_and_count_lines_are_entered_by_item_code_scan_and_item_list()
        {
            TestDevice.StartOfDay();
            var page = Assert.IsType<InventoryLineItemPage>(OpenFromLanding("Transactions"));

            ChooseType(page, "Receive", "555");
            Finger.Type(Entry(page, "entryItem"), "100001", complete: true);
            Finger.Type(Entry(page, "entryCaseQty"), "2");
            Finger.Type(Entry(page, "entryPcQty"), "1");
            Finger.Type(Entry(page, "entryWeight"), "50", complete: true);     // a weighed item

            ChooseType(page, "Adjustment");
            Scan("012345678912");
            Finger.Type(Entry(page, "entryPcQty"), "3");
            // The sign command flips the piece quantity, so 3 is saved as -3.
            Finger.Do(() => ((InventoryLineItemViewModel)page.BindingContext).SignCommand.Execute("PcQty"));
            // Completing the weight entry saves the line; for an unweighed item the field is
            // simply completed empty.
            Finger.Do(() => ((IEntryController)Entry(page, "entryWeight")).SendCompleted());

            ChooseType(page, "Physical Count");
            // An empty item code opens the items popup to pick from.
            Finger.Type(Entry(page, "entryItem"), "", complete: true);
            var popup = Assert.IsType<ItemsPopupView>(TestDevice.Top);
            var list = Finger.Find<SfListView>(popup);
            Finger.Do(() => list.TapItem(Finger.Rows<Items>(list).Single(i => i.ItemCode == "200001")));
            Assert.Same(page, TestDevice.Top);
            Finger.Type(Entry(page, "entryCaseQty"), "4");
            Finger.Type(Entry(page, "entryPcQty"), "0", complete: true);

            var lines = Lines();
            // The barcode scanned for the adjustment resolves to item 2; the count of 200001 is
            // item 3 with 4 cases and no pieces.
            Assert.Equal(new[] { "R 1 2 1", "A 2 0 -3", "P 3 4 0" }, lines.Select(l => $"{l.Type} {l.ItemId} {l.CaseQty} {l.Qty}"));
            Assert.Equal(new[] { 555, 0, 0 }, lines.Select(l => l.InvoiceRef));     // only the receive has the delivery number
            Assert.Equal(3.1, lines[0].Cost);
            // Entered lines stay unposted until Post.
            Assert.All(lines, l => Assert.Equal(0, l.Posted));
        }

        [Fact]
        public void Transfer_out_and_in_lines_entered_by_item_code_and_scan_post_to_the_truck_and_are_uploaded_signed()
        {
            TestDevice.StartOfDay();
            // A connected printer lets the later End of Day and posting run through.
            TestDevice.Query(async repo => repo.SetMacAddress(Finger.Printer));
            var page = Assert.IsType<InventoryTransferPage>(OpenFromLanding("Transfers"));

            ChooseType(page, "Transfer Out");
            Finger.Type(Entry(page, "entryItem"), "100002", complete: true);
            Finger.Type(Entry(page, "entryPcQty"), "2");
            Finger.Type(Entry(page, "entryWeight"), "16", complete: true);

            ChooseType(page, "Transfer In");
            Scan("012345678929");
            Finger.Type(Entry(page, "entryCaseQty"), "1");
            Finger.Do(() => ((IEntryController)Entry(page, "entryWeight")).SendCompleted());

            // Transfer out is saved negative, both its pieces and its weight; transfer in stays
            // positive.
            Assert.Equal(new[] { "O 2 0 -2 -16", "I 3 1 0 0" }, Lines().Select(l => $"{l.Type} {l.ItemId} {l.CaseQty} {l.Qty} {l.Weight}"));

            // With no count lines Post opens the print sequence popup directly.
            Finger.Click(Assert.IsType<InvPrintSequencePopup>(OpenFromLanding("Post")), "OK");
            Finger.Answer("Post inventory transactions?", "Yes");
            Finger.Answer("Your transaction(s) have been posted.", "OK");
            // Item 2 had 16 and loses 2; item 3 had 48 and gains one case of 12.
            Assert.Equal((16 - 2, 48 + 12), (Qoh(2), Qoh(3)));
            EndOfDayTests.EndOfDay();
            // The upload keeps the transfer out's negative quantity.
            Assert.Contains("\"Type\": \"O\",\r\n  \"ItemId\": 2,\r\n  \"Qty\": -2,", Finger.Uploads("inventoryTrx").Last());
        }

        [Fact]
        public void A_transfer_out_line_is_entered_by_picking_the_item_from_the_list()
        {
            TestDevice.StartOfDay();
            var page = Assert.IsType<InventoryTransferPage>(OpenFromLanding("Transfers"));
            ChooseType(page, "Transfer Out");

            Finger.Type(Entry(page, "entryItem"), "", complete: true);
            // The popup's button closes it without a pick, and the page is back on top.
            Finger.Do(() => ((IButtonController)Finger.Find<Button>(Assert.IsType<ItemsPopupView>(TestDevice.Top))).SendClicked());
            Assert.Same(page, TestDevice.Top);

            Finger.Type(Entry(page, "entryItem"), "", complete: true);
            var list = Finger.Find<SfListView>(Assert.IsType<ItemsPopupView>(TestDevice.Top));
            Finger.Do(() => list.TapItem(Finger.Rows<Items>(list).Single(i => i.ItemCode == "100002")));
            Assert.Same(page, TestDevice.Top);
            Finger.Type(Entry(page, "entryPcQty"), "2");
            Finger.Type(Entry(page, "entryWeight"), "16", complete: true);

            Assert.Equal("O 2 0 -2 -16", Lines().Select(l => $"{l.Type} {l.ItemId} {l.CaseQty} {l.Qty} {l.Weight}").Single());
        }

        [Fact]
        public void A_line_needs_a_type_a_known_item_and_a_quantity_but_a_count_may_be_zero()
        {
            TestDevice.StartOfDay();
            var page = OpenFromLanding("Transactions");
            // The same piece entry is reused through the test, since the page keeps its views.
            var pieces = Entry(page, "entryPcQty");

            Finger.Do(() => ((IEntryController)pieces).SendCompleted());
            // Each rule is checked in turn, so every alert must be answered before the next step.
            Finger.Answer("Please select a transaction type.", "OK");

            ChooseType(page, "Adjustment");
            Finger.Type(Entry(page, "entryItem"), "999999", complete: true);
            Finger.Answer("No item found.", "OK");
            Scan("000000000000");
            Finger.Answer("No item found.", "OK");
            Finger.Do(() => ((IEntryController)pieces).SendCompleted());
            Finger.Answer("Please select an item.", "OK");

            // A known item without any quantity is refused, and no line is saved.
            Finger.Type(Entry(page, "entryItem"), "200001", complete: true);
            Finger.Do(() => ((IEntryController)pieces).SendCompleted());
            Finger.Answer("Please enter a quantity.", "OK");
            Assert.Empty(Lines());

            ChooseType(page, "Physical Count");
            // A count saves a zero quantity without asking, for the item still chosen (item 3).
            Finger.Do(() => ((IEntryController)pieces).SendCompleted());
            Assert.Null(DeviceScreen.Alert);
            Assert.Equal("P 3 0 0", Lines().Select(l => $"{l.Type} {l.ItemId} {l.CaseQty} {l.Qty}").Single());
        }

        [Fact]
        public void The_review_lists_unposted_lines_by_type_and_edits_and_deletes_them()
        {
            TestDevice.StartOfDay();
            Add("R", 1, 1, 0);
            Add("A", 2, 0, -1);
            var entry = OpenFromLanding("Transactions");
            Finger.Do(() => ((InventoryLineItemViewModel)entry.BindingContext).ReviewCommand.Execute(null));
            var review = Assert.IsType<InventoryPage>(TestDevice.Top);
            var list = Finger.Find<SfListView>(review);
            // The review groups its rows by type code.
            Assert.Equal(new[] { "A", "R" }, Finger.Groups(list).OrderBy(g => g));
            // The row shows the type's name rather than its code.
            Assert.Contains("Receive", Finger.Texts(list));

            Finger.Do(() => list.TapItem(Finger.Rows<InvTrxDisplay>(list).Single(l => l.Type == "R")));
            var edit = Assert.IsType<InventoryLineItemPage>(TestDevice.Top);
            Finger.Type(Entry(edit, "entryCaseQty"), "5");
            Finger.Type(Entry(edit, "entryPcQty"), "1");
            // Completing the weight saves the edit and returns to the review without an alert.
            Finger.Do(() => ((IEntryController)Entry(edit, "entryWeight")).SendCompleted());
            Assert.Null(DeviceScreen.Alert?.Message);
            Assert.Equal("R 1 5 1", Lines().Select(l => $"{l.Type} {l.ItemId} {l.CaseQty} {l.Qty}").First());
            Assert.Same(review, TestDevice.Top);

            // A swipe asks before deleting the line and then confirms the deletion.
            Finger.Do(() => list.SwipeItem(Finger.Rows<InvTrxDisplay>(list).Single(l => l.Type == "A")));
            Finger.Answer("Are you sure you want to delete inventory transaction?", "Yes");
            Finger.Answer("Inventory transaction was deleted.", "OK");

            Assert.Equal("R 1 5 1", Lines().Select(l => $"{l.Type} {l.ItemId} {l.CaseQty} {l.Qty}").Single());
            Assert.Single(Finger.Rows<InvTrxDisplay>(list));
        }

        [Fact]
        public void Posting_shows_the_count_adjustments_prints_the_journal_and_updates_the_truck()
        {
            TestDevice.StartOfDay();
            TestDevice.Query(async repo => repo.SetMacAddress(Finger.Printer));
            Add("R", 1, 1, 1);
            Add("P", 3, 2, 6);
            var landing = OpenFromLanding("Post");
            var adjustments = Assert.IsType<AdjustmentsPopup>(landing);
            var adjs = ((AdjustmentsPopupViewModel)adjustments.BindingContext).Adjs;
            // Counted 2 cases and 6 pieces make 30 against 48 on the truck, so the adjustment is
            // 30 - 48 = -18.
            Assert.Equal("On truck: 48   Counted: 30   Adjustment: -18", adjs.Single().AdjustmentMsg);
            Finger.Click(adjustments, "OK");

            var sequence = Assert.IsType<InvPrintSequencePopup>(TestDevice.Top);
            // The view model's ItemChecked is set to true before OK.
            Finger.Do(() => ((InvPrintSequencePopupViewModel)sequence.BindingContext).ItemChecked = true);
            Finger.Click(sequence, "OK");
            Finger.Answer("Post inventory transactions?", "Yes");
            Finger.Answer("Your transaction(s) have been posted.", "OK");

            var journal = File.ReadAllText(Path.Combine(TestDevice.DataFolder, "storage", Finger.Printer + ".txt"));
            Assert.Contains("Inventory Transaction Journal", journal);
            // The lines were written without an invoice reference, so the journal shows 0.
            Assert.Contains("Delivery Number: 0", journal);
            Assert.Contains("Smoked Ham", journal);
            // 20 on hand plus one case and one piece: for item 1 a case is two pieces, so 20 + 3.
            Assert.Equal(20 + 3, Qoh(1));
            // A count replaces the on-hand quantity with the counted 30.
            Assert.Equal(30, Qoh(3));
            Assert.All(Lines(), l => Assert.Equal(1, l.Posted));
            Assert.IsType<InventoryLandingPage>(TestDevice.Top);
        }

        [Fact]
        public void Posting_needs_lines_on_the_device_and_a_printer()
        {
            TestDevice.StartOfDay();
            // With no lines Post only shows an alert.
            OpenFromLanding("Post");
            Finger.Answer("There are no inventory transactions on device.", "OK");

            Add("A", 1, 0, 2);
            Finger.SfClick(TestDevice.Top, "Post");
            Finger.Click(Assert.IsType<InvPrintSequencePopup>(TestDevice.Top), "OK");
            Assert.StartsWith("You are not connected to a printer.", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");

            // Without a printer nothing is posted and the quantity on hand is unchanged.
            Assert.Equal(0, Lines().Single().Posted);
            Assert.Equal(20, Qoh(1));
        }
    }
}
