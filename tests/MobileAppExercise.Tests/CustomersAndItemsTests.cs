/*
 * Drives the customer list and the truck item list through search, the filter popup and the item
 * details page, then checks what the lists show. Each test calls TestDevice.StartOfDay first and
 * then navigates the Shell route. Finger finds and taps views on the UI thread and waits for idle.
 * The list helpers read the bound items of the visible rows, so each check sees what a driver
 * would see after a search or a filter.
 */
using System.Linq;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Views;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xunit;

namespace MobileAppExercise.Tests
{
    public class CustomersAndItemsTests
    {
        /// <summary>
        /// Sorted by code, so the checks hold whatever order the list shows its rows in.
        /// </summary>
        static string[] Customers(SfListView list) => Finger.Rows<Customers>(list).Select(c => c.CustomerCode).OrderBy(c => c).ToArray();

        static string[] Items(SfListView list) => Finger.Rows<ItemsDisplay>(list).Select(i => i.ItemCode).OrderBy(c => c).ToArray();

        /// <summary>
        /// Setting the SearchBar text is what reruns the search; Do waits until the app is idle
        /// before the rows are read.
        /// </summary>
        static void Search(Page page, string text) => Finger.Do(() => Finger.Find<SearchBar>(page).Text = text);

        /// <summary>Opens the title bar's filter, picks the row whose text is shown, and taps a button.</summary>
        static void Filter(Page page, string pick, string button)
        {
            // The first button with this text on the page, its title view included, opens the
            // filter popup.
            Finger.Click(page, "\uf0b0");
            var popup = Assert.IsAssignableFrom<Rg.Plugins.Popup.Pages.PopupPage>(TestDevice.Top);
            if (pick != null)
                Finger.Do(() =>
                {
                    var combo = Finger.Find<SfComboBox>(popup);
                    // Matches a chain name or a category description, so one helper serves both
                    // the customers page and the items page; First throws when no entry has the
                    // text.
                    combo.SelectedItem = combo.DataSource.Cast<object>().First(o => (o as Chains)?.Name == pick || (o as ItemCategories)?.Description == pick);
                });
            Finger.Click(popup, button);
            // The popup must be closed and the list page back on top before the rows are read.
            Assert.Same(page, TestDevice.Top);
        }

        [Fact]
        public void The_driver_browses_searches_and_filters_customers_by_chain()
        {
            TestDevice.StartOfDay();
            Finger.Navigate("//customers");
            var page = Assert.IsType<CustomersPage>(TestDevice.Top);
            var list = Finger.Find<SfListView>(page);
            Assert.Equal(new[] { "C001", "C002", "C003" }, Customers(list));

            // "LAKE" in capitals still finds C002, so the search ignores case.
            Search(page, "LAKE");
            Assert.Equal(new[] { "C002" }, Customers(list));
            Search(page, "c00");
            // "c00" is in all three codes, so the search also matches on the code.
            Assert.Equal(3, Customers(list).Length);

            Filter(page, "Fresh Chain", "APPLY");
            Assert.Equal(new[] { "C001", "C003" }, Customers(list));
            // The search applies on top of the chain filter: of the two Fresh Chain customers only
            // C003 matches "hill".
            Search(page, "hill");
            Assert.Equal(new[] { "C003" }, Customers(list));
        }

        [Fact]
        public void Resetting_the_chain_filter_shows_every_chain_again()
        {
            TestDevice.StartOfDay();
            Finger.Navigate("//customers");
            var page = TestDevice.Top;
            var list = Finger.Find<SfListView>(page);
            Filter(page, "Fresh Chain", "APPLY");
            Assert.Equal(2, Customers(list).Length);

            // The popup reopens on the chain chosen before; RESET drops it.
            Filter(page, null, "RESET");
            Assert.Equal(3, Customers(list).Length);
        }

        [Fact]
        public void The_driver_browses_items_by_category_with_stock_searches_filters_and_opens_one()
        {
            TestDevice.StartOfDay();
            Finger.Navigate("//items");
            var page = Assert.IsType<BHItemsPage>(TestDevice.Top);
            var list = Finger.Find<SfListView>(page);
            // The items page groups its rows by category, and the group header rows are not
            // counted among the items.
            Assert.Equal(new[] { "Cheeses", "Meats" }, Finger.Groups(list).OrderBy(g => g));
            Assert.Equal(new[] { "100001", "100002", "200001" }, Items(list));
            Assert.Equal(48, Finger.Rows<ItemsDisplay>(list).Single(i => i.ItemCode == "200001").totQoh);
            // The 48 on hand for 200001 reaches the row as the label text "Qoh: 48".
            Assert.Contains("Qoh: 48", Finger.Texts(list));

            Search(page, "TURKEY");
            Assert.Equal(new[] { "100002" }, Items(list));
            // The search is cleared first, so only the category narrows the list.
            Search(page, "");
            Filter(page, "Cheeses", "APPLY");
            Assert.Equal(new[] { "200001" }, Items(list));
            Search(page, "ham");
            // "ham" matches only a Meats item, so with Cheeses applied nothing is left.
            Assert.Empty(Items(list));
            Search(page, "2000");
            // Single fails unless "2000" leaves exactly the one Cheeses row.
            var swiss = Finger.Rows<ItemsDisplay>(list).Single();

            Finger.Do(() => list.TapItem(swiss));
            var details = Assert.IsType<BHItemDetailsPage>(TestDevice.Top);
            Assert.Equal("Swiss Cheese 8oz", details.Title);
            // The details page shows the category as a label and the item code in an entry.
            Assert.Contains(Finger.All(details).OfType<Label>(), l => l.Text == "Cheeses");
            Assert.Contains(Finger.All(details).OfType<Entry>(), e => e.Text == "200001");
        }
    }
}
