/*
 * Drives line entry the way a driver does, starting from the transactions list after StartOfDay,
 * and checks what ends up in the repository and in the printer file. NewTransaction, AddLine and
 * PickReason are internal so other test classes can build their transactions from them. Most steps
 * run on DeviceScreen.Run and are followed by TestDevice.Idle, so pending UI work settles before
 * the next step reads the screen. Saved lines are read back by the page's header id. Printouts are
 * read from a storage file named after the value given to SetMacAddress. Calls must follow screen
 * order: NewTransaction needs the list on top, and AddLine a line page.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    /// <summary>Line entry (#5) and printing (#6), from the transactions list as a driver goes.</summary>
    public class LineEntryTests
    {
        /// <summary>
        /// PrinterText reads this value plus .txt from storage; the other print test classes use
        /// different constants, so each class reads its own file.
        /// </summary>
        const string Mac = "AC3FA4000001";

        /// <summary>The "+" button, a customer, a type from the type popup, then Next.</summary>
        internal static LineItemPage NewTransaction(string customerCode, string type)
        {
            // Precondition: the transactions list must be on top, as it is right after StartOfDay;
            // otherwise IsType fails before anything is clicked.
            var list = Assert.IsType<TransactionsPage>(TestDevice.Top);
            // Searches every descendant of the list page and clicks the first button whose text is
            // that glyph.
            DeviceScreen.Run(() => ((IButtonController)Finger.All(list).OfType<Button>().First(b => b.Text == "\uf067")).SendClicked());
            TestDevice.Idle();
            var page = Assert.IsType<NewTransactionPage>(TestDevice.Top);
            // Single fails the test if the customer code is missing or appears twice; the
            // repository object is then set as the list selection.
            var customer = TestDevice.Query(repo => repo.GetAllCustomersAsync()).Single(c => c.CustomerCode == customerCode);
            DeviceScreen.Run(() =>
            {
                page.FindByName<ListView>("CustomersListView").SelectedItem = customer;
                // The first view in tree order that carries a tap recognizer is tapped directly,
                // and that tap opens the type popup read from the popup stack below.
                var frame = Finger.All(page).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                frame.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(frame);
            });
            TestDevice.Idle();
            // The type popup is the last one pushed; setting its list's SelectedItem to the type
            // text picks that type.
            DeviceScreen.Run(() => ((TransactionsTypePopupView)PopupNavigation.PopupStack.Last())
                .FindByName<ListView>("transactionTypesListView").SelectedItem = type);
            TestDevice.Idle();
            // Confirm leaves the new-transaction page for line entry, which IsType checks once
            // Idle has let navigation finish.
            DeviceScreen.Run(() => ((IButtonController)page.FindByName<Button>("btnConfirm")).SendClicked());
            TestDevice.Idle();
            return Assert.IsType<LineItemPage>(TestDevice.Top);
        }

        /// <summary>Types an item code key by key, taps its row in the list and enters pieces (or cases, by that entry), after any cases given.</summary>
        internal static void AddLine(LineItemPage page, string itemCode, int pieces, string entry = "entryPcQty", int cases = 0)
        {
            // Each prefix is set in its own UI call, so the text changes as often as a typed code
            // would: "200001" gives "2", "20" and so on up to all six characters, and each change
            // can narrow the list.
            for (int i = 1; i <= itemCode.Length; i++)
                DeviceScreen.Run(() => page.FindByName<Entry>("entryItem").Text = itemCode.Substring(0, i));
            // Idle lets the narrowing finish before the list's ItemsSource is read.
            TestDevice.Idle();
            DeviceScreen.Run(() =>
            {
                var lv = page.FindByName<ListView>("lvItems");
                // Single needs exactly one listed row with that code; the row is chosen by
                // selection, not by a tap.
                lv.SelectedItem = ((IEnumerable<Items>)lv.ItemsSource).Single(i => i.ItemCode == itemCode);
            });
            TestDevice.Idle();
            DeviceScreen.Run(() =>
            {
                // With the default of 0 the case entry is left untouched.
                if (cases > 0)
                    page.FindByName<Entry>("entryCaseQty").Text = cases.ToString();
                // The named entry takes the pieces value, and Completed commits it; callers read
                // the saved line straight afterwards.
                var pc = page.FindByName<Entry>(entry);
                pc.Text = pieces.ToString();
                ((IEntryController)pc).SendCompleted();
            });
            TestDevice.Idle();
        }

        /// <summary>Picks the reason with this code in the reason popup on top.</summary>
        internal static void PickReason(string code)
        {
            DeviceScreen.Run(() =>
            {
                var lv = ((ReasonPopupView)PopupNavigation.PopupStack.Last()).FindByName<ListView>("reasonListView");
                // Single fails if the popup lists no reason with that code, or lists more than
                // one.
                lv.SelectedItem = ((IEnumerable<Reason>)lv.ItemsSource).Single(r => r.ReasonCode == code);
            });
            TestDevice.Idle();
        }

        /// <summary>
        /// Reads the stored lines for the header the page is editing, so tests check what was saved
        /// rather than what the page shows.
        /// </summary>
        static List<SlsLin> Lines(LineItemPage page) => TestDevice.Query(repo => repo.GetSlsLinAsync(page.viewModel.SlshdrId));

        static void ToolbarItem(Page page, string text)
        {
            // Single by text: a missing or doubled toolbar label fails here.
            DeviceScreen.Run(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == text)).Activate());
            TestDevice.Idle();
        }

        static string PrinterText() => File.ReadAllText(Path.Combine(TestDevice.DataFolder, "storage", Mac + ".txt"));

        [Fact]
        public void A_typed_item_code_and_its_row_add_a_priced_invoice_line()
        {
            TestDevice.StartOfDay();
            var page = NewTransaction("C002", "Invoice");

            AddLine(page, "200001", 3);

            // One saved line; its extended price is 3 × 2.69 = 8.07.
            var line = Assert.Single(Lines(page));
            Assert.Equal(3, line.PickQty);
            Assert.Equal(2.69, line.GrossPrice, 2);          // C002's customer price
            Assert.Equal(8.07, line.ExtPrice, 2);            // sold by the each
            // Once the line is saved, the item entry is empty again for the next code.
            Assert.Equal("", DeviceScreen.Run(() => page.FindByName<Entry>("entryItem").Text));
            // Building a row from the template checks that the list has a template and that it
            // makes a ViewCell.
            var row = DeviceScreen.Run(() => page.FindByName<ListView>("lvItems").ItemTemplate.CreateContent());
            Assert.IsType<ViewCell>(row);                  // rows show through their template
        }

        [Fact]
        public void A_line_entered_on_a_device_that_writes_a_decimal_comma_keeps_its_price()
        {
            TestDevice.StartOfDay();
            var page = NewTransaction("C002", "Invoice");
            // The culture changes only after the transaction is open, so only line entry runs with
            // a decimal comma.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
            try
            {
                AddLine(page, "200001", 3);
            }
            finally
            {
                // Set in finally so a failing AddLine cannot leave later tests under de-DE; it
                // sets en-US, not whatever value was there before.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            }

            var line = Assert.Single(Lines(page));
            // Both prices must still come out as 2.69 and 8.07.
            Assert.Equal((2.69, 8.07), (line.GrossPrice, line.ExtPrice));
        }

        [Fact]
        public void A_chain_promotion_running_on_the_ship_date_replaces_the_price()
        {
            TestDevice.StartOfDay();
            var page = NewTransaction("C001", "Invoice");   // Fresh Chain: 100002 at 5.79 until 2030

            AddLine(page, "100002", 1);

            Assert.Equal(5.79, Assert.Single(Lines(page)).GrossPrice, 2);
        }

        [Fact]
        public void A_return_line_needs_a_reason_and_keeps_it()
        {
            TestDevice.StartOfDay();
            var page = NewTransaction("C002", "Invoice");
            // Tapping the type button turns entry into returns and opens the reason popup, which
            // is then dismissed without a choice.
            DeviceScreen.Run(() => ((IButtonController)page.FindByName<Button>("btnType")).SendClicked());
            TestDevice.Idle();
            DeviceScreen.Run(() => PopupNavigation.Instance.PopAsync());   // the driver cancels the reason list
            TestDevice.Idle();

            // With no reason chosen, the line is refused with an alert, and after OK nothing has
            // been saved.
            AddLine(page, "200001", 2);
            Assert.Equal("Select a reason for the return.", DeviceScreen.Alert?.Message);
            TestDevice.Answer("OK");
            Assert.Empty(Lines(page));

            DeviceScreen.Run(() => ((IButtonController)page.FindByName<Button>("btnType")).SendClicked());   // back to sale
            DeviceScreen.Run(() => ((IButtonController)page.FindByName<Button>("btnType")).SendClicked());   // return again
            // The two taps have no Idle between them; the second reopens the reason popup, and
            // Idle lets it appear before PickReason reads the stack.
            TestDevice.Idle();
            PickReason("DMG");
            AddLine(page, "200001", 2);

            // The saved return line carries line type 1 and reason id 1, which is DMG's id in this
            // data.
            var line = Assert.Single(Lines(page));
            Assert.Equal(1, line.LineType);
            Assert.Equal(1, line.ReasonId);
        }

        [Fact]
        public void Printing_an_invoice_from_line_entry_writes_it_to_the_printer_and_marks_it_printed()
        {
            TestDevice.StartOfDay();
            // The address is set before the transaction, so the print goes to the file that
            // PrinterText reads.
            DeviceScreen.Run(() => App.ItemRepo.SetMacAddress(Mac));
            var page = NewTransaction("C001", "Invoice");
            AddLine(page, "200001", 3);
            // The header id is kept because the page is gone by the end, when the header is read
            // back.
            int id = page.viewModel.SlshdrId;

            ToolbarItem(page, "Print Invoice");
            // Yes prints once; answering No to the OK question prints again and asks again, and
            // Yes ends it, so two copies land in the file.
            Assert.Equal("Would you like to print transaction?", DeviceScreen.Alert?.Message);
            TestDevice.Answer("Yes");
            Assert.Contains("Transaction print OK?", DeviceScreen.Alert?.Message);
            TestDevice.Answer("No");                         // not OK: it prints again
            TestDevice.Answer("Yes");

            var text = PrinterText();
            // Splitting gives one more part than there are occurrences, so Length − 1 counts the
            // copies: two here.
            Assert.Equal(2, text.Split("Swiss Cheese").Length - 1);
            Assert.Contains("Corner Deli", text);
            // After printing, the header is marked printed and the app is back on the transactions
            // list.
            Assert.Equal("Y", TestDevice.Query(repo => repo.GetSlsHdrById(id))[0].PrtFlag);
            Assert.IsType<TransactionsPage>(TestDevice.Top);
        }

        [Fact]
        public void The_item_list_popup_sorts_and_searches_and_hands_the_tapped_item_with_its_customer_price_to_the_line()
        {
            TestDevice.StartOfDay();
            var page = NewTransaction("C002", "Invoice");
            // The button labelled "..." opens the item list popup, which TestDevice.Top then
            // reports.
            Finger.Click(page, "...");
            var popup = Assert.IsType<ItemsPopupView>(TestDevice.Top);
            var list = DeviceScreen.Run(() => popup.FindByName<Syncfusion.ListView.XForms.SfListView>("itemsListView"));
            // Item codes in the order the list shows them after its sort and search.
            IEnumerable<string> Shown() => DeviceScreen.Run(() => list.DataSource.DisplayItems.OfType<Items>().Select(i => i.ItemCode).ToList());

            // The popup's only image button opens the sort popup.
            Finger.Do(() => ((IButtonController)Finger.All(popup).OfType<ImageButton>().Single()).SendClicked());
            var sort = Assert.IsType<SortPopup>(TestDevice.Top);
            Finger.Do(() =>
            {
                // Segment 1 and the Description field are set, and the test then relies on the row
                // tap to apply the sort.
                sort.FindByName<Syncfusion.XForms.Buttons.SfSegmentedControl>("sort").SelectedIndex = 1;
                var fields = sort.FindByName<ListView>("sortListView");
                fields.SelectedItem = fields.ItemsSource.Cast<Sort>().Single(f => f.SortBy == "Description");
                fields.NotifyRowTapped(0, null);
            });
            Assert.Equal(new[] { "200001", "100001", "100002" }, Shown());

            Finger.Type(popup, "entrySearch", "ham");
            Assert.Equal(new[] { "100001" }, Shown());
            Finger.Type(popup, "entrySearch", "swiss");               // a new search, not within the last one
            Assert.Equal(new[] { "200001" }, Shown());
            // With one item left, tapping it closes the popup and hands that item and C002's price
            // of 2.69 to the line page.
            Finger.Do(() => list.TapItem(list.DataSource.DisplayItems.OfType<Items>().Single()));
            Assert.Same(page, TestDevice.Top);
            Assert.Equal(("200001", 2.69), (page.viewModel.SelectItem.ItemCode, page.viewModel.GrossPrice));
            Assert.Equal("$2.69", DeviceScreen.Run(() => page.FindByName<Entry>("entryGrossPriceInput").Text));   // shown as money the first time too
        }

        /// <summary>
        /// Grid entries are matched by StyleId, and tests index them by row, so list order is taken
        /// as row order.
        /// </summary>
        static List<Entry> GridEntries(LineItemPage page, string styleId) =>
            DeviceScreen.Run(() => Finger.All(page.FindByName<View>("itemsDataGrid")).OfType<Entry>().Where(e => e.StyleId == styleId).ToList());

        /// <summary>Types a quantity into a grid cell's entry as a finger does: focus, text, enter.</summary>
        static void TypeInGrid(Entry entry, string text)
        {
            // IsFocused is read-only for code, so it is set the way a renderer sets it, and the
            // entry is focused before its text changes.
            Finger.Do(() => entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true));
            Finger.Do(() =>
            {
                entry.Text = text;
                ((IEntryController)entry).SendCompleted();
            });
        }

        [Fact]
        public void Quantities_typed_in_the_order_grid_become_order_lines_priced_by_the_case_count()
        {
            TestDevice.StartOfDay();
            var page = NewTransaction("C002", "Order");
            // The toolbar item switches the line page to the grid, which the view model flag
            // confirms.
            ToolbarItem(page, "Grid View");
            Assert.True(page.viewModel.GridViewVisible);

            TypeInGrid(GridEntries(page, "gridEntry")[0], "3");        // 100001, weighed: 30 lb at 5.09
            TypeInGrid(GridEntries(page, "gridCaseEntry")[2], "2");    // 200001, 12 to the case, 2.69 for C002

            // Lines are sorted by item id to match the tuples: item 1 holds 3 as an order
            // quantity, and 30 lb × 5.09 = 152.70; item 3 holds 2 cases, and 2 × 12 × 2.69 =
            // 64.56.
            var lines = Lines(page).OrderBy(l => l.ItemId).ToList();
            Assert.Equal(new[] { (1, 3, 0, 152.7), (3, 0, 2, 64.56) }, lines.Select(l => (l.ItemId, l.OrdQty, l.CaseOrdQty, l.ExtPrice)));
        }

        [Fact]
        public void A_category_narrows_the_grid_to_its_items_with_the_customers_pars_and_enter_on_its_last_row_moves_to_the_next_category()
        {
            TestDevice.StartOfDay();
            var page = NewTransaction("C001", "Order");
            ToolbarItem(page, "Grid View");
            // The Category control opens the category picker, and choosing Cheeses closes it
            // again.
            Finger.Tap(page, "Category");
            var categories = Assert.IsType<CategorySelectionPopup>(TestDevice.Top);
            Finger.Do(() =>
            {
                var list = Finger.All(categories).OfType<ListView>().Single();
                list.SelectedItem = list.ItemsSource.Cast<ItemCategories>().Single(c => c.Description == "Cheeses");
            });
            Assert.Same(page, TestDevice.Top);
            // Only 200001 remains, with C001's par of 6.
            Assert.Equal(new[] { ("200001", 6) }, page.viewModel.DisplayItems.Select(i => (i.ItemCode, i.Par)));

            // Enter on the only row, which is also the last one, saves an order of 4 and moves the
            // grid to the next category, whose two items show pars 4 and 0.
            TypeInGrid(GridEntries(page, "gridEntry").Single(), "4");
            Assert.Equal(4, Assert.Single(Lines(page)).OrdQty);
            Assert.Equal(new[] { ("100001", 4), ("100002", 0) }, page.viewModel.DisplayItems.Select(i => (i.ItemCode, i.Par)));
        }
    }
}
