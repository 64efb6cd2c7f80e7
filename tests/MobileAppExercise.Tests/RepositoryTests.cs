/*
 * Tests for ItemsRepository against a fresh copy of the test database. They check that loaders
 * replace a table's rows and return how many rows they stored. Rows with a null code or a repeated
 * key are dropped, and the first row for a key wins. Other tests cover the joins behind the
 * customer, inventory and open-order queries, transaction numbers taken from the control row, and
 * ClearDb.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileAppExercise.Models;
using Xunit;

namespace MobileAppExercise.Tests
{
    public class RepositoryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own database copy.
        /// </summary>
        readonly ItemsRepository repo = new ItemsRepository(TestDb.Copy());

        [Fact]
        public async Task A_loader_replaces_the_tables_rows_and_drops_the_rows_it_cannot_store()
        {
            await repo.InsertItemCategories(new List<ItemCategories>
            {
                new ItemCategories { ItemCatId = 1, CatCode = "DAI", Description = "Dairy" },
                new ItemCategories { ItemCatId = 2, CatCode = "MEA", Description = "Meat" },
            });

            // The second load replaces the first. Of its three rows, only FRZ is stored: the null
            // code and the repeated id 3 are dropped, so the count is 1.
            int count = await repo.InsertItemCategories(new List<ItemCategories>
            {
                new ItemCategories { ItemCatId = 3, CatCode = "FRZ", Description = "Frozen" },
                new ItemCategories { ItemCatId = 4, CatCode = null, Description = "No code" },
                new ItemCategories { ItemCatId = 3, CatCode = "DUP", Description = "Same id" },
            });

            var rows = await repo.GetAllItemCategories();
            Assert.Equal(1, count);
            Assert.Equal("FRZ", Assert.Single(rows).CatCode);
        }

        [Fact]
        public async Task Item_pricing_loads_into_the_shipped_table_keyed_by_customer_and_item()
        {
            // The third row repeats the key (customer 1, item 10) with another price. Two rows are
            // stored, and the first price, 2.5, is the one kept.
            int count = await repo.InsertItemPricingAsync(new List<ItemPricing>
            {
                new ItemPricing { CustomerId = 1, CustomerCode = "C1", ItemId = 10, ItemCode = "I10", NetPrice = 2.5 },
                new ItemPricing { CustomerId = 1, CustomerCode = "C1", ItemId = 11, ItemCode = "I11", NetPrice = 3 },
                new ItemPricing { CustomerId = 1, CustomerCode = "C1", ItemId = 10, ItemCode = "I10", NetPrice = 9 },
            });

            Assert.Equal(2, count);
            Assert.Equal(2.5, Assert.Single(await repo.GetItemPricingAsync("C1", "I10")).NetPrice);
        }

        [Fact]
        public async Task The_shipped_schema_answers_the_report_and_list_queries()
        {
            await repo.InsertItemsAsync(new List<Items> { new Items { ItemId = 10, ItemCode = "I10", Description = "Cheddar", CaseCnt = 12 } });
            await repo.InsertChainsAsync(new List<Chains> { new Chains { ChainId = 5, Name = "Corner Stores" } });
            await repo.InsertCustomersAsync(new List<Customers> { new Customers { CustomerId = 1, CustomerCode = "C1", Name = "Deli", ChainId = 5 } });

            // ChainName is filled from Chains through the customer's ChainId.
            Assert.Equal("Corner Stores", Assert.Single(await repo.GetAllCustomers()).ChainName);
            Assert.Equal("I10", Assert.Single(await repo.GetInventoryStatus()).ItemCode);
            // No orders were loaded, so the query gives no rows but must still run against the
            // schema.
            Assert.Empty(await repo.GetOpenOrders("2026-01-01", "2026-12-31", "itemcode"));
        }

        [Fact]
        public void Transaction_numbers_follow_NextRef_skip_numbers_in_use_and_wrap_to_StartRef_at_EndRef()
        {
            // The device is launched first because this test runs its steps inside
            // DeviceScreen.Run.
            TestDevice.Launch();
            Xamarin.Forms.Platform.Android.DeviceScreen.Run(async () =>
            {
                // Trace: the first number is 100001. Header 100002 is then stored, so the next
                // call skips it and gives 100003.
                Assert.Equal(100001, await repo.GetRefNo());
                await repo.InsertSlsHdrAsync(new SlsHdr { RefNo = "100002", Type = "O" });
                Assert.Equal(100003, await repo.GetRefNo());

                var control = (await repo.GetControlData())[0];
                // Moving NextRef to EndRef makes the next call wrap. It returns 100000 and stores
                // 100000 back as NextRef.
                control.NextRef = control.EndRef;
                await repo.UpdateControlAsync(control);
                Assert.Equal(100000, await repo.GetRefNo());
                Assert.Equal(100000, (await repo.GetControlData())[0].NextRef);
            });
        }

        [Fact]
        public async Task ClearDb_empties_every_table_the_settings_row_included()
        {
            await repo.InsertItemCategories(new List<ItemCategories> { new ItemCategories { ItemCatId = 1, CatCode = "DAI" } });
            // The copied database starts with one settings row, which ClearDb must remove as well.
            Assert.Single(await repo.GetControlData());

            await repo.ClearDb();

            Assert.Empty(await repo.GetControlData());
            Assert.Empty(await repo.GetAllItemCategories());
        }
    }
}
