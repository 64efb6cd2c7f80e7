/*
 * Reads and writes the app's local SQLite database. Reference tables such as items, customers,
 * pricing and reasons are replaced in bulk from lists. Sales headers (SlsHdr), their lines,
 * payments and barcodes, and inventory transactions are created, edited, locked and voided one
 * record at a time. The constructor opens two connections to the same file: an async one used by
 * most queries, and a synchronous one for statements assembled as command text, including the
 * blocking line inserts. Several methods read the first Control row for SortStyle and the
 * reference-number range, so that row must exist before lines are listed or numbers handed out.
 */
using System;
using System.Globalization;
using Xamarin.Essentials;
using SQLite;
using MobileAppExercise.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Xamarin.Forms;

namespace MobileAppExercise
{
    public partial class ItemsRepository
    {
        /// <summary>
        /// Async connection used by most methods. Inside the RunInTransactionAsync callbacks, the
        /// lambda parameter of the same name hides this field and is the synchronous connection
        /// sqlite-net passes in. That is why those bodies call Insert and CreateTable without
        /// await.
        /// </summary>
        SQLiteAsyncConnection conn; //datalayer api
        /// <summary>
        /// Synchronous connection to the same file. It runs statements built with CreateCommand or
        /// new SQLiteCommand, and the blocking InsertSlsLin overloads, which return the
        /// affected-row count directly.
        /// </summary>
        SQLiteConnection connection; //datalayer api

        /// <summary>
        /// Set only by the read methods that catch failures: GetAllItemsAsync,
        /// GetAllCustomersAsync, GetAllOrdersAsync, GetSlsHdrAsync and GetReasonsAsync. None of
        /// them clears it on success, so it can still hold the message from an earlier failed call.
        /// </summary>
        public string StatusMessage { get; set; }

        /// <summary>
        /// Both connections open the same dbPath. No table is created here; tables come from the
        /// CreateTable calls in the bulk insert methods or from a file that already has them.
        /// </summary>
        public ItemsRepository(string dbPath)
        {
            conn = new SQLiteAsyncConnection(dbPath);
            connection = new SQLiteConnection(dbPath);
        }

        /// <summary>
        /// Empties 25 tables one after another, each with its own awaited statement, so an
        /// exception part way leaves earlier tables empty and later ones untouched. CustRoutes and
        /// BrokenCase are not in the list and keep their rows. Control is emptied too, so GetRefNo
        /// and the Control-sorted line queries, which read controls[0], need a Control row inserted
        /// again before they are used.
        /// </summary>
        public async System.Threading.Tasks.Task ClearDb()
        {
            await conn.DeleteAllAsync<ChainItems>();
            await conn.DeleteAllAsync<Chains>();
            await conn.DeleteAllAsync<Columns>();
            await conn.DeleteAllAsync<Control>();
            await conn.DeleteAllAsync<CustPar>();
            await conn.DeleteAllAsync<Customers>();
            await conn.DeleteAllAsync<Depts>();
            await conn.DeleteAllAsync<InvTrx>();
            await conn.DeleteAllAsync<InvSer>();
            await conn.DeleteAllAsync<InvoiceStyles>();
            await conn.DeleteAllAsync<ItemCategories>();
            await conn.DeleteAllAsync<ItemPricing>();
            await conn.DeleteAllAsync<Items>();
            await conn.DeleteAllAsync<ItemsDisplay>();
            await conn.DeleteAllAsync<OpenAR>();
            await conn.DeleteAllAsync<Promotions>();
            await conn.DeleteAllAsync<Reason>();
            await conn.DeleteAllAsync<Salesmen>();
            await conn.DeleteAllAsync<SlsHdr>();
            await conn.DeleteAllAsync<SlsLin>();
            await conn.DeleteAllAsync<SlsPay>();
            await conn.DeleteAllAsync<SlsSer>();
            await conn.DeleteAllAsync<Surcharges>();
            await conn.DeleteAllAsync<Terms>();
            await conn.DeleteAllAsync<TruckItem>();
        }

        //Control table
        public async System.Threading.Tasks.Task<int> InsertControlAsync(Control control)
        {
            return await conn.InsertAsync(control);
        }

        /// <summary>
        /// Matches the row by the Control primary key and returns how many rows were updated.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateControlAsync(Control control)
        {
            return await conn.UpdateAsync(control);
        }

        /// <summary>
        /// The UPDATE has no WHERE clause, so the address goes into every Control row. It returns
        /// the number changed, which is 0 when the table is empty. A null address is stored as an
        /// empty string, and the value is bound as a parameter.
        /// </summary>
        public int SetMacAddress(string macAddress)
        {
            string commandText = "UPDATE Control SET MacAddress = ?";
            var command = connection.CreateCommand(commandText, macAddress ?? "");
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Same shape as SetMacAddress, for the Test column: it writes every Control row and stores
        /// null as an empty string.
        /// </summary>
        public int SetTest(string test)
        {
            string commandText = "UPDATE Control SET Test = ?";
            var command = connection.CreateCommand(commandText, test ?? "");
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// App inserts a Control row only when this returns none.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Control>> GetControlData()
        {
            var queryString = "SELECT * FROM Control";
            return await conn.QueryAsync<Control>(queryString);
        }
        /// <summary>
        /// Runs the DELETE through QueryAsync, which yields no rows, so the list returned is empty.
        /// Afterwards, methods that read controls[0] throw until a Control row is inserted again.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Control>> ResetControlData()
        {
            var queryString = "DELETE FROM Control";
            return await conn.QueryAsync<Control>(queryString);
        }

        /// <summary>
        /// Writes DbName into every Control row; a null name is stored as an empty string.
        /// </summary>
        public int SetDb(string dbName)
        {
            string commandText = "UPDATE Control SET DbName = ?";
            var command = connection.CreateCommand(commandText, dbName ?? "");
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates every Control row. Unlike the setters above, it binds a null value as NULL
        /// instead of turning it into an empty string.
        /// </summary>
        public async System.Threading.Tasks.Task<int> SetLastSyncOperation(String lastSyncOperation)
        {
            var queryString = $"UPDATE Control SET LastSyncOperation = ?";
            return await conn.ExecuteAsync(queryString, lastSyncOperation);
        }

        // InvoiceStyles Table
        public async System.Threading.Tasks.Task<int> ClearInvoiceStyles()
        {
            // Deletes all InvoiceStyles rows and returns the count removed; InsertInvoiceStyles
            // calls it before loading the new list.
            return await conn.DeleteAllAsync<InvoiceStyles>();
        }

        /// <summary>
        /// Replaces the whole InvoiceStyles table with the given list. It creates the table if
        /// missing (sqlite-net's CreateTable also adds columns the model has gained), clears
        /// existing rows through ClearInvoiceStyles, then inserts each style. A style whose insert
        /// throws, for example on a duplicate primary key, is skipped and not counted, so 10 styles
        /// with one repeated key return 9. An empty list leaves the table empty and returns 0.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertInvoiceStyles(List<InvoiceStyles> invStyles)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                // CreateTable runs first so the clear and the inserts below have a table to work
                // on in a freshly created database.
                conn.CreateTable<InvoiceStyles>();
                ClearInvoiceStyles().Wait();
                foreach (InvoiceStyles i in invStyles)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            // count is captured by the lambda and raised inside the callback. It is read only
            // after RunInTransactionAsync has completed, so it holds the final number of rows
            // stored.
            return count;
        }

        public async System.Threading.Tasks.Task<List<InvoiceStyles>> GetInvoiceStyles()
        {
            var queryString = "SELECT * FROM InvoiceStyles";
            return await conn.QueryAsync<InvoiceStyles>(queryString);
        }

        public async System.Threading.Tasks.Task<List<InvoiceStyles>> GetInvoiceStylesById(int invoiceStyleId)
        {
            var queryString = "SELECT * FROM InvoiceStyles WHERE invoiceStyleId = ?";
            // Returns a list even though one id is looked up; it is empty when no style has that
            // id.
            return await conn.QueryAsync<InvoiceStyles>(queryString, invoiceStyleId);
        }

        //Columns Table
        public async System.Threading.Tasks.Task<int> ClearColumns()
        {
            return await conn.DeleteAllAsync<Columns>();
        }

        /// <summary>
        /// Same replace-all pattern as InsertInvoiceStyles, for the Columns rows of every invoice
        /// style at once. Rows of styles absent from the list disappear as well.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertColumns(List<Columns> columns)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<Columns>();
                ClearColumns().Wait();
                foreach (Columns i in columns)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        public async System.Threading.Tasks.Task<List<Columns>> GetAllColumns()
        {
            var queryString = "SELECT * FROM Columns";
            return await conn.QueryAsync<Columns>(queryString);
        }

        /// <summary>
        /// Returns the columns of one invoice style in ascending fieldSequence; an unknown style id
        /// yields an empty list.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Columns>> GetColumns(int invoiceStyleId)
        {
            var queryString = "SELECT * FROM Columns WHERE invoiceStyleId = ? ORDER BY fieldSequence";
            return await conn.QueryAsync<Columns>(queryString, invoiceStyleId);
        }

        /// <summary>
        /// Both the style id and uniqueFieldName must match. SQLite's default text comparison is
        /// case-sensitive, so the name has to match letter case too.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Columns>> GetColumnsByName(int invoiceStyleId, string fieldName)
        {
            var queryString = "SELECT * FROM Columns WHERE invoiceStyleId = ? AND uniqueFieldName = ?";
            return await conn.QueryAsync<Columns>(queryString, invoiceStyleId, fieldName);
        }

        //Items table
        public async System.Threading.Tasks.Task<int> ClearItemsAsync()
        {
            return await conn.DeleteAllAsync<Items>();
        }

        public async System.Threading.Tasks.Task<int> ClearItemsDisplayAsync()
        {
            return await conn.DeleteAllAsync<ItemsDisplay>();
        }

        /// <summary>
        /// On any exception it stores the message in StatusMessage and returns an empty list. An
        /// empty result alone therefore does not tell a failed read from an empty table.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Items>> GetAllItemsAsync()
        {
            try
            {
                return await conn.Table<Items>().ToListAsync();
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
            }
            return new List<Items>();
        }

        public async System.Threading.Tasks.Task<List<ItemsDisplay>> GetAllItemsWithCategory()
        {
            // The inner JOIN drops items whose ItemCatId has no ItemCategories row. The LEFT JOIN
            // keeps items without a TruckItem row, leaving the TruckItem columns null for them.
            // The category's Description comes back as Category, leaving Description for the item.
            var queryString = "SELECT Items.*, ItemCategories.ItemCatId, ItemCategories.Description AS 'Category', TruckItem.itemId, TruckItem.totQoh FROM Items JOIN ItemCategories ON Items.ItemCatId = ItemCategories.ItemCatId LEFT JOIN TruckItem ON Items.itemId = TruckItem.itemId";
            return await conn.QueryAsync<ItemsDisplay>(queryString);
        }

        public async System.Threading.Tasks.Task<List<ItemsDisplay>> GetAllItemsDisplay()
        {
            var queryString = "SELECT * FROM ItemsDisplay";
            return await conn.QueryAsync<ItemsDisplay>(queryString);
        }

        public async System.Threading.Tasks.Task<List<Items>> GetItemByItemCodeAsync(string itemCode)
        {
            var queryString = "SELECT * FROM Items WHERE ItemCode = ?";
            return await conn.QueryAsync<Items>(queryString, itemCode);
        }

        public async System.Threading.Tasks.Task<List<Items>> GetItemByItemIdAsync(int itemId)
        {
            var queryString = "SELECT * FROM Items WHERE ItemId = ?";
            return await conn.QueryAsync<Items>(queryString, itemId);
        }

        public async System.Threading.Tasks.Task<List<Items>> GetItemByUpc(string upc)
        {
            var queryString = "SELECT * FROM Items WHERE UPC = ?";
            return await conn.QueryAsync<Items>(queryString, upc);
        }

        public async System.Threading.Tasks.Task<List<Items>> GetItemByCategory(int itemCatId)
        {
            var queryString = "SELECT * FROM Items WHERE ItemCatId = ?";
            return await conn.QueryAsync<Items>(queryString, itemCatId);
        }

        public async System.Threading.Tasks.Task<List<ItemsDisplay>> GetItemDisplayByCategory(int itemCatId)
        {
            var queryString = "SELECT * FROM ItemsDisplay WHERE ItemCatId = ?";
            return await conn.QueryAsync<ItemsDisplay>(queryString, itemCatId);
        }

        /// <summary>
        /// CustPar is LEFT JOINed, but the WHERE test on CustPar.customerId removes rows with no
        /// par for that customer. Only items in the category that the customer has a par row for
        /// come back. The inner JOIN to ItemCategories also drops items whose category row is
        /// missing.
        /// </summary>
        public async System.Threading.Tasks.Task<List<ItemsDisplay>> GetItemDisplayByCategoryWithPars(int itemCatId, int customerId)
        {
            var queryString = "SELECT ItemsDisplay.*, CustPar.itemId, CustPar.customerId, CustPar.par FROM ItemsDisplay LEFT JOIN CustPar ON ItemsDisplay.ItemId = CustPar.itemId JOIN ItemCategories on ItemsDisplay.itemCatId = ItemCategories.ItemCatId WHERE ItemsDisplay.ItemCatId = ? AND CustPar.customerId = ?";
            return await conn.QueryAsync<ItemsDisplay>(queryString, itemCatId, customerId);
        }
        /// <summary>
        /// As the method above without the category filter: the WHERE on CustPar.customerId leaves
        /// only items that have a par row for this customer.
        /// </summary>
        public async System.Threading.Tasks.Task<List<ItemsDisplay>> GetItemDisplayByCategoryWithPars2(int customerId)
        {
            var queryString = "SELECT ItemsDisplay.*, CustPar.itemId, CustPar.customerId, CustPar.par FROM ItemsDisplay LEFT JOIN CustPar ON ItemsDisplay.ItemId = CustPar.itemId WHERE CustPar.customerId = ?";
            return await conn.QueryAsync<ItemsDisplay>(queryString, customerId);
        }

        public async System.Threading.Tasks.Task<List<ItemsDisplay>> ItemCatStep(int itemCatId)
        {
            var queryString = "SELECT * FROM ItemsDisplay ";
            return await conn.QueryAsync<ItemsDisplay>(queryString, itemCatId);
        }

        /// <summary>
        /// Inner join, so there is one row per CustPar entry of the customer, ordered by seqNo. An
        /// item with two par rows for the customer appears twice.
        /// </summary>
        public async System.Threading.Tasks.Task<List<ItemsDisplay>> GetItemsWPars(int customerId)
        {
            var queryString = "SELECT ItemsDisplay.*, CustPar.* FROM ItemsDisplay JOIN CustPar ON ItemsDisplay.ItemId = CustPar.itemId WHERE CustPar.customerId = ? ORDER BY seqNo";
            return await conn.QueryAsync<ItemsDisplay>(queryString, customerId);
        }

        /// <summary>
        /// Builds one customer's item list from two halves joined by UNION. The first half is
        /// ItemsDisplay rows with no CustPar entry for the customer, each given a null par. The
        /// second half is Items rows that have a CustPar entry for the customer, each carrying that
        /// par. customerId is bound twice, once per half. UNION removes rows that are exactly
        /// alike, and the LEFT JOINs to ItemCategories filter nothing.
        /// </summary>
        public async System.Threading.Tasks.Task<List<ItemsDisplay>> GetItemsWithPars(int customerId)
        {
            var queryString = "SELECT i.itemId, i.itemCode, i.description, i.ItemCatId,  null AS 'par' FROM ItemsDisplay i LEFT JOIN ItemCategories c ON i.itemCatId = c.ItemCatId WHERE itemId NOT IN (SELECT itemId FROM CustPar WHERE customerId = ?) " +
                "UNION " +
                "SELECT i.itemId, i.itemCode, i.description, i.itemCatId,  p.par FROM items i LEFT JOIN ItemCategories c ON i.itemCatId = c.itemCatId JOIN CustPar p ON i.itemId = p.itemId WHERE p.customerId = ?";
            return await conn.QueryAsync<ItemsDisplay>(queryString, customerId, customerId);
        }

        public async System.Threading.Tasks.Task<List<ItemsDisplay>> GetItemsWithPars2(int customerId)
        {
            var queryString = "SELECT i.itemId, i.itemCode, i.description, i.ItemCatId,  null AS 'par' FROM ItemsDisplay i LEFT JOIN ItemCategories c ON i.itemCatId = c.ItemCatId WHERE itemId NOT IN (SELECT itemId FROM CustPar WHERE customerId = ?) " +
                "UNION " +
                "SELECT i.itemId, i.itemCode, i.description, i.itemCatId, p.par FROM items i LEFT JOIN ItemCategories c ON i.itemCatId = c.itemCatId JOIN CustPar p ON i.itemId = p.itemId";
            return await conn.QueryAsync<ItemsDisplay>(queryString, customerId, customerId);
        }

        /// <summary>
        /// The scanned value is matched against the ChainItem column of ChainItems.
        /// </summary>
        public async System.Threading.Tasks.Task<List<ChainItems>> GetChainItemByUpc(string upc)
        {
            var queryString = "SELECT * FROM ChainItems WHERE ChainItem = ?";
            return await conn.QueryAsync<ChainItems>(queryString, upc);
        }

        /// <summary>
        /// Stores the entered quantities on the ItemsDisplay row, not on a SlsLin. ClearItemOrdQty
        /// and ClearItemOrdQtys set them back to 0. Parameters are bound in SQL order: ordQty,
        /// CaseQty, itemId.
        /// </summary>
        public async System.Threading.Tasks.Task<int> SetItemOrdQty(int itemId, int ordQty, int CaseQty)
        {
            var queryString = "UPDATE ItemsDisplay SET OrdQty = ?, CaseQty = ? WHERE ItemId = ?";
            return await conn.ExecuteAsync(queryString, ordQty, CaseQty, itemId);
        }

        /// <summary>
        /// Returns the net weight of one transaction's lines: summed gross weight minus summed
        /// tare. LineType 0 lines add, and every other LineType subtracts. For UnitType 'E', the
        /// weight is units × StdWgt, where units = CasePickQty × the line's CaseCnt + PickQty. Tare
        /// is then either TareWgt percent of that weight (TarePerFlag 1) or units × TareWgt. Other
        /// unit types use the line's stored GrossWgt and Tare.
        /// </summary>
        public async System.Threading.Tasks.Task<decimal> GetVolumeDiscWgt(int SlsHdrId)
        {
            // Example, one LineType 0 line of UnitType 'E': CasePickQty 2, CaseCnt 12 and PickQty
            // 3 give 27 units, and StdWgt 1.5 gives 40.5. With TarePerFlag 1 and TareWgt 10, the
            // tare is 0.10 × 40.5 = 4.05, leaving 36.45. The joins need the header's items and
            // customer to exist; the outer query keeps only a positive total.
            var queryString = "select VolDiscWgt from (SELECT sum(case(UnitType) WHEN 'E' THEN case (linetype) when 0 then ((CasePickQty * S.CaseCnt) + PickQty) * StdWgt else ((CasePickQty * S.CaseCnt) + PickQty) * StdWgt * -1 end ELSE case (linetype) when 0 then GrossWgt else GrossWgt * -1 end END) - sum(case(UnitType) WHEN 'E' THEN Case(TarePerFlag) WHEN 1 THEN case (linetype) when 0 then (TareWgt / 100) * ((CasePickQty * S.CaseCnt) + PickQty) * StdWgt else (TareWgt/100) * ((CasePickQty * S.CaseCnt) + PickQty) * StdWgt * -1 end ELSE case (linetype) when 0 then ((CasePickQty * S.CaseCnt) + PickQty) * TareWgt else ((CasePickQty * S.CaseCnt) + PickQty) * TareWgt * -1 end END ELSE case (linetype) when 0 then  S.Tare else S.Tare * -1 end END) as VolDiscWgt from SlsLin S, Items I, Customers C, SlsHdr H where H.SlsHdrId = ? and S.SlsHdrId = H.SlsHdrId and I.ItemId = S.ItemId and C.CustomerId = H.CustomerId) A where VolDiscWgt is not null and VolDiscWgt > 0";
            // When the outer filter leaves no row, sqlite-net's ExecuteScalar yields
            // default(decimal), which is 0. A non-positive net weight and a header without lines
            // therefore both return 0.
            return await conn.ExecuteScalarAsync<decimal>(queryString, SlsHdrId);
        }

        public async System.Threading.Tasks.Task<int> ClearItemOrdQty(int itemId)
        {
            var queryString = "UPDATE ItemsDisplay SET OrdQty = 0, CaseQty = 0 WHERE ItemId = ?";
            return await conn.ExecuteAsync(queryString, itemId);
        }

        /// <summary>
        /// Resets the entered quantities on every ItemsDisplay row; the single-item form above does
        /// it for one ItemId.
        /// </summary>
        public async System.Threading.Tasks.Task<int> ClearItemOrdQtys()
        {
            var queryString = "UPDATE ItemsDisplay SET OrdQty = 0, CaseQty = 0";
            return await conn.ExecuteAsync(queryString);
        }

        /// <summary>
        /// Deletes by the Items primary key; the other properties of the passed object play no
        /// part.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DeleteItemAsync(Items item)
        {
            return await conn.DeleteAsync(item);
        }

        public async System.Threading.Tasks.Task<int> InsertItemAsync(Items item)
        {
            return await conn.InsertAsync(item);
        }

        /// <summary>
        /// Replaces the Items table the same way as InsertInvoiceStyles. ItemsDisplay and TruckItem
        /// are loaded by their own methods and can differ from Items until those run.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertItemsAsync(List<Items> items)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<Items>();
                ClearItemsAsync().Wait();
                foreach (Items i in items)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        /// <summary>
        /// Deleting the old ItemsDisplay rows also drops any OrdQty and CaseQty values stored
        /// through SetItemOrdQty; the new rows carry whatever the list holds.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertItemsDisplayAsync(List<ItemsDisplay> itemsDisplay)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<ItemsDisplay>();
                ClearItemsDisplayAsync().Wait();
                foreach (ItemsDisplay i in itemsDisplay)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        public async System.Threading.Tasks.Task<int> UpdateItemAsync(Items item)
        {
            return await conn.UpdateAsync(item);
        }

        /// <summary>
        /// The UPDATE runs through QueryAsync, so the returned list is empty rather than a row
        /// count.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsLin>> UpdateItemLastCost(double lastCost, int itemId)
        {
            var queryString = $"UPDATE Items SET LastCost = ? WHERE ItemId = ?";
            return await conn.QueryAsync<SlsLin>(queryString, lastCost, itemId);
        }

        //ItemCategories table
        public async System.Threading.Tasks.Task<int> ClearItemCategoriesAsync()
        {
            return await conn.DeleteAllAsync<ItemCategories>();
        }

        public async System.Threading.Tasks.Task<List<ItemCategories>> GetAllItemCategories()
        {
            var queryString = "SELECT * FROM ItemCategories";
            return await conn.QueryAsync<ItemCategories>(queryString);
        }

        public async System.Threading.Tasks.Task<List<ItemCategories>> GetItemCategoryAsync(int itemCatId)
        {
            var queryString = "SELECT * FROM ItemCategories WHERE ItemCatId = ?";
            return await conn.QueryAsync<ItemCategories>(queryString, itemCatId);
        }

        /// <summary>
        /// Replace-all refresh of categories. GetAllItemsWithCategory and the inventory display
        /// queries inner-join ItemCategories, so an item whose category is missing from this list
        /// drops out of those results afterwards.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertItemCategories(List<ItemCategories> itemCats)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<ItemCategories>();
                ClearItemCategoriesAsync().Wait();
                foreach (ItemCategories i in itemCats)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        //ItemPricing table
        public async System.Threading.Tasks.Task<List<ItemPricing>> GetItemPricingAsync(string customerCode, string itemCode)
        {
            // Pricing is looked up by customer code and item code, not by ids; both must match
            // exactly.
            var queryString = "SELECT * FROM ItemPricing WHERE CustomerCode = ? AND ItemCode = ?";
            return await conn.QueryAsync<ItemPricing>(queryString, customerCode, itemCode);
        }

        public async System.Threading.Tasks.Task<List<ItemPricing>> GetAllItemPricingAsync()
        {
            var queryString = "SELECT * FROM ItemPricing";
            return await conn.QueryAsync<ItemPricing>(queryString);
        }

        public async System.Threading.Tasks.Task<int> ClearItemPricingAsync()
        {
            return await conn.DeleteAllAsync<ItemPricing>();
        }

        /// <summary>
        /// Replace-all refresh like InsertInvoiceStyles. A failing row is skipped, whereas in
        /// InsertPricing below a failure undoes the whole batch.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertItemPricingAsync(List<ItemPricing> itemPricing)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<ItemPricing>();
                ClearItemPricingAsync().Wait();
                foreach (ItemPricing i in itemPricing)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        public async System.Threading.Tasks.Task<int> UpdateItemPricingAsync(ItemPricing item)
        {
            return await conn.UpdateAsync(item);
        }

        /// <summary>
        /// Inserts one ItemPricing row on the synchronous connection. The ids are written into the
        /// text as integers, and netPrice with the invariant culture, so 2.5 is written as 2.5 even
        /// where the device culture would give 2,5 and split the VALUES list. The two codes are
        /// bound as parameters.
        /// </summary>
        public int TestInsert(int customerId, string customerCode, int itemId, string itemCode, double netPrice)
        {
            string commandText = "INSERT INTO ItemPricing (CustomerId, CustomerCode, ItemId, ItemCode, NetPrice) VALUES(" + customerId.ToString() + ", ?, " + itemId.ToString() + ", ?, " + netPrice.ToString(CultureInfo.InvariantCulture) + ")";
            var command = connection.CreateCommand(commandText, customerCode, itemCode);
            return command.ExecuteNonQuery();

        }
        /// <summary>
        /// Adds the rows to the existing pricing without clearing it first. Nothing is caught in
        /// the callback, so sqlite-net rolls the transaction back and rethrows on the first failing
        /// row: either all rows go in or none do.
        /// </summary>
        public async System.Threading.Tasks.Task InsertPricing(List<ItemPricing> pricing)
        {
            await conn.RunInTransactionAsync(conn =>
            {
                int count = 0;
                foreach (ItemPricing p in pricing)
                {
                    count++;
                    conn.Insert(p);
                }
            });
        }
        /// <summary>
        /// Executes the caller's SQL text exactly as given, with no parameters; the caller supplies
        /// the whole statement.
        /// </summary>
        public async System.Threading.Tasks.Task InsertPricing2(string query)
        {
            await conn.ExecuteAsync(query);
        }

        //Chain table
        public async System.Threading.Tasks.Task<int> ClearChainsAsync()
        {
            return await conn.DeleteAllAsync<Chains>();
        }

        public async System.Threading.Tasks.Task<List<Chains>> GetAllChains()
        {
            var queryString = "SELECT * FROM Chains";
            return await conn.QueryAsync<Chains>(queryString);
        }

        public async System.Threading.Tasks.Task<List<Chains>> GetChainByChainId(int chainId)
        {
            var queryString = "SELECT * FROM Chains WHERE ChainId = ?";
            return await conn.QueryAsync<Chains>(queryString, chainId);
        }

        /// <summary>
        /// Replace-all refresh of chains. GetAllCustomers LEFT JOINs Chains, so a customer whose
        /// chain is missing afterwards still appears, but with a null ChainName.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertChainsAsync(List<Chains> chains)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<Chains>();
                ClearChainsAsync().Wait();
                foreach (Chains i in chains)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        public async System.Threading.Tasks.Task<int> ClearChainItemsAsync()
        {
            return await conn.DeleteAllAsync<ChainItems>();
        }

        public async System.Threading.Tasks.Task<List<ChainItems>> GetChainItemsById(int chainId, int itemId)
        {
            var queryString = "SELECT * FROM ChainItems WHERE ChainId = ? AND ItemId = ?";
            return await conn.QueryAsync<ChainItems>(queryString, chainId, itemId);
        }

        /// <summary>
        /// Replace-all refresh of chain items; GetChainItemByUpc and GetChainItemsById read the
        /// rows stored here.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertChainItemsAsync(List<ChainItems> chainItems)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<ChainItems>();
                ClearChainItemsAsync().Wait();
                foreach (ChainItems i in chainItems)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        //custpar
        public async System.Threading.Tasks.Task<int> ClearCustPars()
        {
            return await conn.DeleteAllAsync<CustPar>();
        }

        /// <summary>
        /// Replaces every customer's par rows at once. The par queries above read this table, so
        /// after a refresh an item can move between the with-par and without-par halves of
        /// GetItemsWithPars.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertCustPars(List<CustPar> custPars)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<CustPar>();
                ClearCustPars().Wait();
                foreach (CustPar i in custPars)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        public async System.Threading.Tasks.Task<List<CustPar>> GetCustPars()
        {
            var queryString = "SELECT * FROM CustPar";
            return await conn.QueryAsync<CustPar>(queryString);
        }

        public async System.Threading.Tasks.Task<List<CustPar>> GetCustParById(int custParId)
        {
            var queryString = "SELECT * FROM CustPar WHERE custParId = ?";
            return await conn.QueryAsync<CustPar>(queryString, custParId);
        }

        //CustRoutes table
        public async System.Threading.Tasks.Task<int> ClearCustRoutes()
        {
            return await conn.DeleteAllAsync<CustRoutes>();
        }

        /// <summary>
        /// Replace-all refresh of routes. ClearDb does not empty CustRoutes, so routes remain after
        /// a full clear until this runs again.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertCustRoutes(List<CustRoutes> custRoutes)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<CustRoutes>();
                ClearCustRoutes().Wait();
                foreach (CustRoutes i in custRoutes)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        public async System.Threading.Tasks.Task<List<CustRoutes>> GetCustRoutes()
        {
            var queryString = "SELECT * FROM CustRoutes";
            return await conn.QueryAsync<CustRoutes>(queryString);
        }

        public async System.Threading.Tasks.Task<List<CustRoutes>> GetCustRoutesByCustId(int custId)
        {
            var queryString = "SELECT * FROM CustRoutes WHERE customerId = ?";
            return await conn.QueryAsync<CustRoutes>(queryString, custId);
        }

        /// <summary>
        /// Returns customer rows for one day code in stopNum order; dow must equal the stored text.
        /// A customer with two route rows on the same day appears twice.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Customers>> GetCustRoutesByDow(string dow)
        {
            var queryString = "SELECT * FROM Customers JOIN CustRoutes ON Customers.CustomerId = CustRoutes.customerId WHERE CustRoutes.dow = ? ORDER BY CustRoutes.stopNum";
            return await conn.QueryAsync<Customers>(queryString, dow);
        }

        //Customers table
        public async System.Threading.Tasks.Task<int> ClearCustomersAsync()
        {
            return await conn.DeleteAllAsync<Customers>();
        }

        public async System.Threading.Tasks.Task<List<Customers>> GetAllCustomers()
        {
            // The LEFT JOIN keeps customers without a chain, whose ChainName is null. The chain's
            // Name is returned as ChainName, leaving Name for the customer.
            var queryString = "SELECT Customers.*, Chains.ChainId, Chains.Name as ChainName FROM Customers LEFT JOIN Chains ON Customers.ChainId = Chains.ChainId";
            return await conn.QueryAsync<Customers>(queryString);
        }

        /// <summary>
        /// Ordered by CustomerCode. Failures go to StatusMessage with an empty list, as in
        /// GetAllItemsAsync.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Customers>> GetAllCustomersAsync()
        {
            try
            {
                return await conn.Table<Customers>().OrderBy(x => x.CustomerCode).ToListAsync();
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
            }
            return new List<Customers>();
        }

        public async System.Threading.Tasks.Task<List<Customers>> GetItemCustomerByIdAsync(int customerId)
        {
            var queryString = "SELECT * FROM Customers WHERE CustomerId = ?";
            return await conn.QueryAsync<Customers>(queryString, customerId);
        }

        /// <summary>
        /// The subquery takes the header's CustomerId. The result is empty when the header does not
        /// exist or its customer row is missing.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Customers>> GetCustomerBySlsHdrId(int slshdrId)
        {
            var queryString = "SELECT * from Customers where Customerid in (select CustomerId from SlsHdr WHERE SlsHdrId = ?)";
            return await conn.QueryAsync<Customers>(queryString, slshdrId);
        }


        public async System.Threading.Tasks.Task<int> InsertCustomerAsyncOg(Customers customer)
        {
            return await conn.InsertAsync(customer);
        }

        /// <summary>
        /// Replace-all refresh of Customers. Balances changed locally through UpdateCustomerBalance
        /// are replaced by the values in the list.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertCustomersAsync(List<Customers> customers)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<Customers>();
                ClearCustomersAsync().Wait();
                foreach (Customers i in customers)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        public async System.Threading.Tasks.Task<int> UpdateCustomerAsync(Customers customer)
        {
            return await conn.UpdateAsync(customer);
        }

        /// <summary>
        /// Subtracts in SQL from the stored value. A balance of 500 after a payment of 120 becomes
        /// 380, and calling it twice subtracts twice.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateCustomerBalance(int customerId, double payment)
        {
            var queryString = $"UPDATE Customers SET Balance = Balance - ? WHERE CustomerId = ?";
            return await conn.ExecuteAsync(queryString, payment, customerId);
        }

        /// <summary>
        /// Chooses the sign from trxType and delete. Adding a transaction raises the balance for
        /// trxType 'I' and lowers it for any other type; deleting one reverses that. Example: an
        /// 'I' transaction of 50 added to a balance of 200 gives 250, and deleting it later brings
        /// it back to 200. Any trxType other than 'I', null included, takes the else branches.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateCustomerBalance(double value, int customerId, string trxType, bool delete)
        {
            string queryString;
            if (delete == true)
            {
                if (trxType == "I")
                {
                    queryString = "UPDATE Customers SET Balance = Balance - ? WHERE CustomerId = ?";
                }
                else
                {
                    queryString = "UPDATE Customers SET Balance = Balance + ? WHERE CustomerId = ?";
                }
            }
            else
            {
                if (trxType == "I")
                {
                    queryString = "UPDATE Customers SET Balance = Balance + ? WHERE CustomerId = ?";
                }
                else
                {
                    queryString = "UPDATE Customers SET Balance = Balance - ? WHERE CustomerId = ?";
                }
            }
            return await conn.ExecuteAsync(queryString, value, customerId);
        }

        //Depts table
        public async System.Threading.Tasks.Task<int> ClearDeptsAsync()
        {
            return await conn.DeleteAllAsync<Depts>();
        }

        /// <summary>
        /// DeptId is matched as the given string.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Depts>> GetDeptById(string deptId)
        {
            var queryString = "SELECT * FROM Depts WHERE DeptId = ?";
            return await conn.QueryAsync<Depts>(queryString, deptId);
        }

        public async System.Threading.Tasks.Task<int> InsertDeptsAsync(List<Depts> depts)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<Depts>();
                ClearDeptsAsync().Wait();
                foreach (Depts i in depts)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        /// <summary>
        /// Removes the transaction's InvSer rows one by one before the transaction itself, so no
        /// serial is left pointing at a deleted InvTrxId. Each delete is a separate statement, so
        /// serials already removed stay removed if a later step throws. The returned count is from
        /// the final delete.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DeleteInvTrx(InvTrxDisplay invTrx)
        {
            var queryString = "SELECT * FROM InvSer WHERE InvTrxId = ?";
            List<InvSer> invSer = await conn.QueryAsync<InvSer>(queryString, invTrx.InvTrxId);
            foreach (InvSer i in invSer)
            {
                await conn.DeleteAsync(i);
            }
            return await conn.DeleteAsync(invTrx);
        }

        /// <summary>
        /// Same order as the overload above, for an InvTrx object: serials first, then the
        /// transaction.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DeleteInvTrx(InvTrx invTrx)
        {
            var queryString = "SELECT * FROM InvSer WHERE InvTrxId = ?";
            List<InvSer> invSer = await conn.QueryAsync<InvSer>(queryString, invTrx.InvTrxId);
            foreach (InvSer i in invSer)
            {
                await conn.DeleteAsync(i);
            }
            return await conn.DeleteAsync(invTrx);
        }

        /// <summary>
        /// Clears all serials before all transactions; the count returned covers InvTrx rows only.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DeleteAllInvTrx()
        {
            var queryString = "DELETE FROM InvSer";
            await conn.ExecuteAsync(queryString);
            queryString = "DELETE FROM InvTrx";
            return await conn.ExecuteAsync(queryString);
        }

        public async System.Threading.Tasks.Task<List<InvTrx>> GetAllInventory()
        {
            var queryString = "SELECT * FROM InvTrx";
            return await conn.QueryAsync<InvTrx>(queryString);
        }

        public async System.Threading.Tasks.Task<List<InvTrx>> GetNonPostedInventory()
        {
            // Posted is compared with the text '0'. PostInventory writes '1', which takes a row
            // out of this list and out of the display lists below that test Posted != '1'.
            var queryString = "SELECT * FROM InvTrx WHERE Posted = '0'";
            return await conn.QueryAsync<InvTrx>(queryString);
        }

        public async System.Threading.Tasks.Task<List<InvTrxDisplay>> GetAllInventoryDisplay()
        {
            // The inner joins to Items and ItemCategories drop transactions whose item or category
            // is missing. A row whose Posted is NULL also fails Posted != '1', because a
            // comparison with NULL is never true.
            var queryString = "SELECT InvTrx.*, Items.Description, Items.ItemCode, ItemCategories.ItemCatId, ItemCategories.Description AS 'Category'  FROM InvTrx JOIN Items ON InvTrx.ItemId = Items.ItemId JOIN ItemCategories ON Items.ItemCatId = ItemCategories.ItemCatId WHERE Posted != '1'";
            return await conn.QueryAsync<InvTrxDisplay>(queryString);
        }

        public async System.Threading.Tasks.Task<List<InvTrxDisplay>> GetAllAdjustmentInventory()
        {
            var queryString = "SELECT InvTrx.*, Items.Description, Items.ItemCode, ItemCategories.ItemCatId, ItemCategories.Description AS 'Category' FROM InvTrx JOIN Items ON InvTrx.ItemId = Items.ItemId JOIN ItemCategories ON Items.ItemCatId = ItemCategories.ItemCatId WHERE Posted != '1' AND Type = 'A'";
            return await conn.QueryAsync<InvTrxDisplay>(queryString);
        }

        public async System.Threading.Tasks.Task<List<InvTrxDisplay>> GetAllReceiveInventory()
        {
            var queryString = "SELECT InvTrx.*, Items.Description, Items.ItemCode, ItemCategories.ItemCatId, ItemCategories.Description AS 'Category' FROM InvTrx JOIN Items ON InvTrx.ItemId = Items.ItemId JOIN ItemCategories ON Items.ItemCatId = ItemCategories.ItemCatId WHERE Posted != '1' AND Type = 'R'";
            return await conn.QueryAsync<InvTrxDisplay>(queryString);
        }

        public async System.Threading.Tasks.Task<List<InvTrx>> GetInvTrxById(int invTrxId)
        {
            var queryString = "SELECT * FROM InvTrx WHERE invTrxId = ?";
            return await conn.QueryAsync<InvTrx>(queryString, invTrxId);
        }

        /// <summary>
        /// Reads plain InvTrx columns into InvTrxDisplay. The item and category columns that
        /// GetAllInventoryDisplay joins in are not selected here, so those fields keep their
        /// defaults.
        /// </summary>
        public async System.Threading.Tasks.Task<List<InvTrxDisplay>> GetInvTrxByItemId(int itemId)
        {
            var queryString = "SELECT * FROM InvTrx WHERE ItemId = ? AND Posted = '0'";
            return await conn.QueryAsync<InvTrxDisplay>(queryString, itemId);
        }

        public async System.Threading.Tasks.Task<List<InvTrxDisplay>> GetInvTransferInByItemId(int itemId)
        {
            var queryString = "SELECT * FROM InvTrx WHERE ItemId = ? AND Posted = '0' and Type = 'I'";
            return await conn.QueryAsync<InvTrxDisplay>(queryString, itemId);
        }

        public async System.Threading.Tasks.Task<List<InvTrxDisplay>> GetInvTransferOutByItemId(int itemId)
        {
            var queryString = "SELECT * FROM InvTrx WHERE ItemId = ? AND Posted = '0' and Type = 'O'";
            return await conn.QueryAsync<InvTrxDisplay>(queryString, itemId);
        }

        /// <summary>
        /// Returns the row with the highest InvTrxId. An empty table gives max() of NULL and so an
        /// empty list.
        /// </summary>
        public async System.Threading.Tasks.Task<List<InvTrx>> GetLastInvTrx()
        {
            var queryString = "SELECT * FROM InvTrx WHERE InvTrxId = (SELECT max(InvTrxId) FROM InvTrx)";
            return await conn.QueryAsync<InvTrx>(queryString);
        }

        public async System.Threading.Tasks.Task<int> InsertInventoryTransactionAsync(InvTrx invTrx)
        {
            return await conn.InsertAsync(invTrx);
        }

        /// <summary>
        /// Returns the object's InvTrxId after the insert instead of InsertAsync's row count.
        /// sqlite-net writes a generated key back into the object when the key is auto-increment.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertandReturnInventoryTransactionAsync(InvTrx invTrx)
        {
            await conn.InsertAsync(invTrx);
            return invTrx.InvTrxId;
        }

        public async System.Threading.Tasks.Task<int> InsertInventorySerAsync(InvSer invSer)
        {
            return await conn.InsertAsync(invSer);
        }

        /// <summary>
        /// The barcode is matched against the Serial column of InvSer rows with Type 'I'; the next
        /// method does the same for Type 'O'.
        /// </summary>
        public async System.Threading.Tasks.Task<List<InvSer>> FindInvTransferInByBarcode(string barcode)
        {
            var queryString = "SELECT * FROM InvSer WHERE Serial = ? AND Type = 'I'";
            return await conn.QueryAsync<InvSer>(queryString, barcode);
        }

        public async System.Threading.Tasks.Task<List<InvSer>> FindInvTransferOutByBarcode(string barcode)
        {
            var queryString = "SELECT * FROM InvSer WHERE Serial = ? AND Type = 'O'";
            return await conn.QueryAsync<InvSer>(queryString, barcode);
        }

        public async System.Threading.Tasks.Task<List<InvSer>> FindInvSersByTrxIdItemId(int InvTrxId, int ItemId)
        {
            var queryString = "SELECT * FROM InvSer WHERE InvTrxId = ? and ItemId = ?";
            return await conn.QueryAsync<InvSer>(queryString, InvTrxId, ItemId);
        }

        public async System.Threading.Tasks.Task<int> DeleteInvSer(InvSer invSer)
        {
            return await conn.DeleteAsync(invSer);
        }

        public async System.Threading.Tasks.Task<int> DeleteInvSer(InvTrx invTrx)
        {
            return await conn.DeleteAsync(invTrx);
        }

        /// <summary>
        /// Marks one transaction posted; it returns 0 when no row has that id.
        /// </summary>
        public async System.Threading.Tasks.Task<int> PostInventory(int invTrxId)
        {
            var queryString = "UPDATE InvTrx SET Posted = '1' WHERE InvTrxId = ?";
            return await conn.ExecuteAsync(queryString, invTrxId);
        }

        public async System.Threading.Tasks.Task<int> UpdateInventoryTransactionAsync(InvTrx invTrx)
        {
            return await conn.UpdateAsync(invTrx);
        }

        //Promotions table
        public async System.Threading.Tasks.Task<int> ClearPromotionsAsync()
        {
            return await conn.DeleteAllAsync<Promotions>();
        }

        public async System.Threading.Tasks.Task<List<Promotions>> GetAllPromotions()
        {
            var queryString = "SELECT * FROM Promotions";
            return await conn.QueryAsync<Promotions>(queryString);
        }

        /// <summary>
        /// Reorders shipDate from the shape MM?DD?YYYY (month at 0–1, day at 3–4, year at 6–9) into
        /// YYYYMMDD text. It is then compared as text against startDate_conv and endDate_conv,
        /// which need the same digit order. Both ends are inclusive.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Promotions>> GetPromotionsByDate(string shipDate, int chainId)
        {
            // A shipDate shorter than 10 characters makes Substring throw
            // ArgumentOutOfRangeException, and a null one throws NullReferenceException.
            string trxDateTime = shipDate.Substring(6, 4) + shipDate.Substring(0, 2) + shipDate.Substring(3, 2);
            var queryString = "SELECT * FROM Promotions WHERE ? >= startDate_conv AND ? <= endDate_conv AND chainId = ?";
            return await conn.QueryAsync<Promotions>(queryString, trxDateTime, trxDateTime, chainId);
        }

        public async System.Threading.Tasks.Task<int> InsertPromotionsAsync(List<Promotions> promotions)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<Promotions>();
                ClearPromotionsAsync().Wait();
                foreach (Promotions i in promotions)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        //OpenAR table
        public async System.Threading.Tasks.Task<int> ClearOpenARAsync()
        {
            return await conn.DeleteAllAsync<OpenAR>();
        }

        public async System.Threading.Tasks.Task<List<OpenAR>> GetOpenAR()
        {
            var queryString = "SELECT * FROM OpenAR";
            return await conn.QueryAsync<OpenAR>(queryString);
        }

        /// <summary>
        /// A null id is bound as NULL, and openARId = NULL is never true, so it returns an empty
        /// list.
        /// </summary>
        public async System.Threading.Tasks.Task<List<OpenAR>> GetOpenARById(int? openARId)
        {
            var queryString = "SELECT * FROM OpenAR WHERE openARId = ?";
            return await conn.QueryAsync<OpenAR>(queryString, openARId);
        }

        public async System.Threading.Tasks.Task<List<OpenAR>> GetOpenARByCustomer(int customerId)
        {
            var queryString = "SELECT * FROM OpenAR WHERE customerId = ?";
            return await conn.QueryAsync<OpenAR>(queryString, customerId);
        }

        /// <summary>
        /// Replace-all refresh of open items for every customer; GetOpenARByCustomer then reads one
        /// customer's share.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertOpenARAsync(List<OpenAR> openTransactions)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<OpenAR>();
                ClearOpenARAsync().Wait();
                foreach (OpenAR i in openTransactions)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        //SlsHdr table
        public async System.Threading.Tasks.Task<List<SlsHdr>> GetAllTransactions()
        {
            var queryString = "SELECT * FROM SlsHdr";
            return await conn.QueryAsync<SlsHdr>(queryString);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetVoidedTransactions()
        {
            // Void is compared with '1', the value VoidTransaction writes. The inner join drops
            // voided headers whose customer row is missing.
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Void = '1'";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString);
        }

        /// <summary>
        /// Deletes the header's SlsLin rows, then the header. Unlike DeleteTransactionAsync, it
        /// leaves the header's SlsSer and SlsPay rows in the tables.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DeleteOrderAsync(SlsHdr slshdr)
        {
            var queryString = "SELECT * FROM SlsLin WHERE SlsHdrId = ?";
            List<SlsLin> slsLines = await conn.QueryAsync<SlsLin>(queryString, slshdr.SlsHdrId);
            foreach (SlsLin i in slsLines)
            {
                await conn.DeleteAsync(i);
            }
            return await conn.DeleteAsync(slshdr);
        }

        public async System.Threading.Tasks.Task<int> DeleteBarcodes(int slshdrId)
        {
            var queryString = "DELETE FROM SlsSer WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(queryString, slshdrId);
        }

        /// <summary>
        /// Deletes child rows first (barcodes, lines, payments) and the header last, so a failure
        /// part way leaves a header that can still be found and deleted again. Each step is its own
        /// statement with no enclosing transaction. Returns the header rows deleted, 0 for an
        /// unknown id.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DeleteTransactionAsync(int slshdrId)
        {
            string query = $"DELETE FROM SlsHdr WHERE SlsHdrId = ?";
            await DeleteBarcodes(slshdrId);
            await DeleteSlsLinBySlsHdrId(slshdrId);
            await DeleteSlsPayBySlsHdrId(slshdrId);
            return await conn.ExecuteAsync(query, slshdrId);
        }

        public async System.Threading.Tasks.Task<int> DeleteSlsLinBySlsHdrId(int slshdrId)
        {
            var queryString = $"DELETE FROM SlsLin WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(queryString, slshdrId);
        }

        public async System.Threading.Tasks.Task<int> EditingTransaction(int slshdrId)
        {
            var queryString = $"UPDATE SlsHdr SET Editing = '1' WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(queryString, slshdrId);
        }



        public async System.Threading.Tasks.Task<List<SlsHdr>> GetAllOrdersAsync()
        {
            try
            {
                return await conn.Table<SlsHdr>().ToListAsync();
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
            }
            return new List<SlsHdr>();
        }

        /// <summary>
        /// Returns one SlsHdr whose only filled field is refNo, holding the largest RefNo as SQLite
        /// compares them. With no headers, that single value is null.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsHdr>> GetRefNoAsync()
        {
            var queryString = "SELECT MAX(RefNo) as refNo FROM SlsHdr";
            return await conn.QueryAsync<SlsHdr>(queryString);
        }

        /// <summary>
        /// Hands out the next reference number from the range in the first Control row. controls[0]
        /// is read directly, so an empty Control table throws ArgumentOutOfRangeException.
        /// </summary>
        public async System.Threading.Tasks.Task<int> GetRefNo()
        {
            var queryString = "SELECT * FROM Control";
            var controls = await conn.QueryAsync<Control>(queryString);

            int refNo;
            // While NextRef is below EndRef, the candidate is NextRef + 1. Once NextRef reaches
            // EndRef, numbering goes back to StartRef in the else branch.
            if(controls[0].NextRef < controls[0].EndRef)
            {
                int count = 1;
                refNo = controls[0].NextRef + 1;
                // Skips numbers already held by a header: each hit moves the candidate to one past
                // the RefNo found, until a lookup returns nothing. Example: NextRef 100, EndRef
                // 200, with 101 and 102 already used. 101 is found, then 102, and 103 is returned.
                while (count > 0)
                {
                    var result = await GetSlsHdrByRefNo(refNo);
                    count = result.Count;
                    if (count > 0)
                    {
                        // RefNo is text on SlsHdr, so Convert.ToInt32 parses it back; a RefNo that
                        // is not a whole number throws FormatException here.
                        refNo = Convert.ToInt32(result[0].RefNo) + 1;
                    }
                }
                // Persists the Xamarin.Forms application Properties dictionary before the Control
                // update; no table is touched by this call.
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                // NextRef rises by exactly one whatever candidate is returned. In the example,
                // NextRef becomes 101 while 103 is handed out. The next call starts from 102 and
                // steps past the used numbers the same way.
                queryString = "UPDATE Control SET NextRef = NextRef + 1";
            }
            else
            {
                // This branch skips the lookup loop, returns StartRef directly and resets NextRef
                // to StartRef. The following call then starts at StartRef + 1 if that is below
                // EndRef.
                refNo = controls[0].StartRef;
                queryString = "UPDATE Control SET NextRef = StartRef";
            }
            await conn.QueryAsync<int>(queryString);
            return refNo;
        }

        /// <summary>
        /// Selects only originalSlsHdrId and SlsHdrId, so the other fields of each returned SlsHdr
        /// keep their defaults. Every header with that RefNo is returned, and CopyTransaction uses
        /// the first.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsHdr>> GetSlsHdrId(string refNo)
        {
            var queryString = $"SELECT originalSlsHdrId, SlsHdrId as slshdrId FROM SlsHdr WHERE RefNo = ?";
            return await conn.QueryAsync<SlsHdr>(queryString, refNo);
        }

        public async System.Threading.Tasks.Task<List<SlsHdr>> GetSlsHdrAsync()
        {
            try
            {
                // Ordered by RefNo as stored. Failures go to StatusMessage with an empty list, as
                // in GetAllItemsAsync.
                return await conn.Table<SlsHdr>().OrderBy(x => x.RefNo).ToListAsync();
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
            }
            return new List<SlsHdr>();
        }

        /// <summary>
        /// Inner join with Customers: a header whose customer row is missing is not returned.
        /// Callers that index [0] then throw ArgumentOutOfRangeException; these are SetDiscount,
        /// SetSurcharge, ApplySurcharge, CopyTransaction and the InsertSlsLin overloads.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsHdr>> GetSlsHdrById(int slshdrId)
        {
            var queryString = $"SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE SlsHdrId = ?";
            return await conn.QueryAsync<SlsHdr>(queryString, slshdrId);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetSlsHdrByIdAsync(int slshdrId)
        {
            var queryString = $"SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE SlsHdrId = ?";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString, slshdrId);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetSlsHdrDisplayAsync()
        {
            // Leaves out voided headers and sorts by Type: 'O' first, then 'I', 'R', 'P', and any
            // other type last. Rows of the same type come in no set order.
            var queryString = $"SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Void != '1' ORDER BY case when SlsHdr.Type = 'O' then 1 when SlsHdr.Type = 'I' then 2 when SlsHdr.Type = 'R' then 3 when SlsHdr.Type = 'P' then 4 else 5 end asc";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString);
        }

        /// <summary>
        /// No filter on Locked, Void or Type: it returns every header that has a matching customer
        /// row.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetSlsHdrDisplayAsyncNotLocked()
        {
            var queryString = $"SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetSlsHdrOrderAsync()
        {
            // 'O' is bound as a parameter and 'N' is written inline; headers of both types come
            // back together, as in GetOpenOrders.
            var queryString = $"SELECT SlsHdr.*, Customers.CustomerId, Customers.name as Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = ? OR Type = 'N'";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString, "O");
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetSlsHdrInvoicesAsync()
        {
            var queryString = $"SELECT SlsHdr.*, Customers.CustomerId, Customers.name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = ?";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString, "I");
        }

        public async System.Threading.Tasks.Task<List<SlsHdr>> GetSlsHdrByRefNo(int refNo)
        {
            var queryString = $"SELECT * FROM SlsHdr WHERE RefNo = ?";
            return await conn.QueryAsync<SlsHdr>(queryString, refNo);
        }

        public async System.Threading.Tasks.Task<List<SlsHdr>> GetSlsHdrByShipDate(string shipDate)
        {
            // Only headers with PrtFlag 'Y' whose ShipDate equals the given text exactly.
            var queryString = $"SELECT * FROM SlsHdr WHERE PrtFlag = 'Y' AND ShipDate = ?";
            return await conn.QueryAsync<SlsHdr>(queryString, shipDate);
        }

        /// <summary>
        /// Both bounds are inclusive and are compared with ShipDate as SQLite compares the stored
        /// values, so the bounds must be in the stored format.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsHdr>> GetSlsHdrByShipDate(string startDate, string endDate)
        {
            var queryString = $"SELECT * FROM SlsHdr WHERE PrtFlag = 'Y' AND ShipDate >= ? AND ShipDate <= ?";
            return await conn.QueryAsync<SlsHdr>(queryString, startDate, endDate);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetTransactionsByShipDate(string startDate, string endDate)
        {
            // Takes headers that are printed or of Type 'O' (printed or not), still unlocked,
            // within the date range. The parentheses keep the OR from absorbing the other
            // conditions.
            var queryString = $"SELECT * FROM SlsHdr WHERE (PrtFlag = 'Y' OR Type = 'O') AND Locked = '0' AND ShipDate >= ? AND ShipDate <= ?";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString, startDate, endDate);
        }

        /// <summary>
        /// Sets Locked '1' on printed headers of one ship date. Once locked, they drop out of
        /// GetTransactionsByShipDate and the range queries that require Locked = '0'.
        /// </summary>
        public async System.Threading.Tasks.Task<int> LockTransactions(string shipDate)
        {
            var queryString = "UPDATE SlsHdr SET Locked = '1' WHERE PrtFlag = 'Y' AND ShipDate = ?";
            return await conn.ExecuteAsync(queryString, shipDate);
        }

        public async System.Threading.Tasks.Task<int> LockTransactions(string startDate, string endDate)
        {
            var queryString = "UPDATE SlsHdr SET Locked = '1' WHERE PrtFlag = 'Y' AND ShipDate >= ? AND ShipDate <= ?";
            return await conn.ExecuteAsync(queryString, startDate, endDate);
        }

        /// <summary>
        /// Locks every header: printed or not, voided or not.
        /// </summary>
        public async System.Threading.Tasks.Task<int> LockTransactions()
        {
            var queryString = "UPDATE SlsHdr SET Locked = '1'";
            return await conn.ExecuteAsync(queryString);
        }

        public async System.Threading.Tasks.Task<int> SetTransactionPrtFlag(string prtFlag, int slshdrId, string transactionType)
        {
            string queryString;
            if (transactionType == "I" || transactionType == "R")
            {
                queryString = "UPDATE SlsHdr SET PrtFlag = ? WHERE SlsHdrId = ?";
            }
            else
            {
                queryString = "UPDATE SlsHdr SET PrtFlag = ? WHERE SlsHdrId = ?";
            }
            return await conn.ExecuteAsync(queryString, prtFlag, slshdrId);
        }

        /// <summary>
        /// Copies the customer's current Discount onto the header. A later change to the customer
        /// reaches the header only if this runs again. Both the header (joined to its customer) and
        /// the customer row must exist, since both lists are read at [0].
        /// </summary>
        public async System.Threading.Tasks.Task<int> SetDiscount(int slshdrId)
        {
            string queryString;
            List<SlsHdr> transaction = await GetSlsHdrById(slshdrId);
            var customers = await GetItemCustomerByIdAsync(transaction[0].CustomerId);
            queryString = $"UPDATE SlsHdr SET Discount = ? WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(queryString, customers[0].Discount, slshdrId);
        }

        public async System.Threading.Tasks.Task<int> SetVolumeDiscount(int slshdrId, double discount)
        {
            string queryString = "UPDATE SlsHdr SET VolumeDisc = ? WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(queryString, discount, slshdrId);
        }

        /// <summary>
        /// Copies the customer's surcharge settings onto the header without touching TrxBalance.
        /// When no Surcharges row matches the customer's surchargeId, it writes nothing and returns
        /// 0.
        /// </summary>
        public async System.Threading.Tasks.Task<int> SetSurcharge(int slshdrId)
        {
            string queryString;
            List<SlsHdr> transaction = await GetSlsHdrById(slshdrId);
            var customers = await GetItemCustomerByIdAsync(transaction[0].CustomerId);
            var surcharges = await GetSurchargeById(customers[0].surchargeId);
            queryString = $"UPDATE SlsHdr SET surchargeId = ?, surchargePct = ?, surchargeAmt = ? WHERE SlsHdrId = ?";

            if (surcharges.Count > 0)
            {
                return await conn.ExecuteAsync(queryString, surcharges[0].surchargeId, surcharges[0].surchargePct, surcharges[0].surchargeAmt, slshdrId);
            }
            return 0;
        }

        /// <summary>
        /// Adds the customer's surcharge to the header's TrxBalance and records the surcharge
        /// fields. A percentage takes precedence: surchargeAmt is used only when surchargePct is 0
        /// or below.
        /// </summary>
        public async System.Threading.Tasks.Task<int> ApplySurcharge(int slshdrId)
        {
            List<SlsHdr> transaction = await GetSlsHdrById(slshdrId);
            string queryString;
            var customers = await GetItemCustomerByIdAsync(transaction[0].CustomerId);
            var surcharges = await GetSurchargeById(customers[0].surchargeId);
            if (surcharges.Count == 0)
            {
                return 0;
            }
            // Starts from the TrxBalance stored now, so the result builds on what SlsHdrRecalc or
            // UpdateTrxBalance last wrote, and each call adds the surcharge to that value.
            double trxBalance = transaction[0].TrxBalance;
            // Example: TrxBalance 200 with surchargePct 3 gives 200 + 200 × 0.03 = 206. With
            // surchargePct 0 and surchargeAmt 5 it gives 205. With both at 0 the balance stays
            // 200, but the surcharge fields are still written.
            if (surcharges[0].surchargePct > 0)
            {
                trxBalance = transaction[0].TrxBalance + (transaction[0].TrxBalance * (surcharges[0].surchargePct / 100));
            }
            else if (surcharges[0].surchargeAmt > 0)
            {
                trxBalance = transaction[0].TrxBalance + surcharges[0].surchargeAmt;
            }
            queryString = $"UPDATE SlsHdr SET TrxBalance = ?, surchargeId = ?, surchargePct = ?, surchargeAmt = ? WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(queryString, trxBalance, surcharges[0].surchargeId, surcharges[0].surchargePct, surcharges[0].surchargeAmt, slshdrId);
        }

        /// <summary>
        /// Copies the transaction first and marks the original void afterwards, so if the copy
        /// throws, the original stays unvoided. The original also gets PrtFlag 'N', which removes
        /// it from every query here that requires PrtFlag 'Y'.
        /// </summary>
        public async System.Threading.Tasks.Task<int> VoidTransaction(int slshdrId)
        {
            string query = $"UPDATE SlsHdr SET Void = '1', PrtFlag = 'N' WHERE SlsHdrId = ?";
            Log.Information("Transaction voided {SlsHdrId}", slshdrId);
            await CopyTransaction(slshdrId);
            return await conn.ExecuteAsync(query, slshdrId);
        }

        /// <summary>
        /// Makes an unprinted, unvoided copy of a header under a fresh number, then copies its
        /// lines and points its SlsSer barcodes at the copy. The header object read from the
        /// database is reused for the insert, so every other header field carries over.
        /// </summary>
        public async System.Threading.Tasks.Task CopyTransaction(int slshdrId)
        {
            List<SlsHdr> result = await GetSlsHdrById(slshdrId);
            SlsHdr transaction = result[0];
            transaction.PrtFlag = "N";
            transaction.Void = 0;
            // Numbering goes through App.ItemRepo.GetRefNo, which also advances NextRef in Control
            // even if the insert below does not happen.
            int refNo = await App.ItemRepo.GetRefNo();
            transaction.RefNo = refNo.ToString();
            // Lines and barcodes are copied only when the insert reports a row added; otherwise
            // the method ends with nothing further written.
            if (await App.ItemRepo.InsertSlsHdrAsync(transaction) > 0)
            {
                Log.Information("{Voided} transaction copied to new transaction {@Transaction}", "void", transaction);
                // Finds the new header by its RefNo to get the id its lines must carry; the first
                // match is used.
                List<SlsHdr> slshdr = await App.ItemRepo.GetSlsHdrId(transaction.RefNo);

                var slsLines = await GetSlsLinAsync(slshdrId);
                foreach (SlsLin sl in slsLines)
                {
                    // SlsLin keeps LineType and Discount as integers, but InsertSlsLin takes
                    // booleans: LineType 1 and Discount 1 become true, and any other value becomes
                    // false.
                    bool lineType = false;
                    if (sl.LineType == 1)
                    {
                        lineType = true;
                    }
                    bool discount = false;
                    if (sl.Discount == 1)
                    {
                        discount = true;
                    }
                    // Uses the synchronous overload that also carries PickFlag, OrdQty, CaseOrdQty
                    // and the two promo flags, so both order and pick quantities are copied. That
                    // overload reads the new header's Source to decide whether originalSlsHdrId is
                    // written.
                    InsertSlsLin(slshdr[0].SlsHdrId, sl.ItemId, sl.PickFlag, sl.Cost, sl.GrossPrice, sl.ExtPrice, sl.CentsOff, sl.OrdQty, sl.CaseOrdQty, sl.CasePickQty, sl.PickQty, sl.GrossWgt, sl.Tare, lineType, "I", sl.LineNum, sl.Unit, sl.UnitType, sl.PromoPrcFlag, sl.PromoShowCents, discount);
                    // The newest SlsLin is fetched only to log the line just inserted.
                    var lineItem = await App.ItemRepo.GetLastSlsLin();
                    Log.Information("Item added to SlsLin {@LineItem} after {Void}", lineItem, "void");
                }

                // Each SlsSer row of the original is given transaction.SlsHdrId, the id on the
                // inserted header object, and written back by primary key in one UpdateSlsSer
                // call.
                var itemSer = await GetSlsSerBySlshdrId(slshdrId);
                foreach (SlsSer si in itemSer)
                {
                    si.SlsHdrId = transaction.SlsHdrId;
                }
                await UpdateSlsSer(itemSer);
            }
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetAllSlsHdr()
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString);
        }

        /// <summary>
        /// Type 'I' headers that are not void, printed or not; GetAllCompletedInvoices narrows this
        /// to PrtFlag 'Y'.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetAllInvoices()
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'I' AND Void != '1'";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetAllCompletedInvoices()
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'I' AND Void != '1' AND PrtFlag = 'Y'";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString);
        }

        /// <summary>
        /// Type 'I' or 'R', not void, and PrtFlag anything but 'Y'. A header whose Void or PrtFlag
        /// is NULL fails the != test and is left out as well.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetAllIncompleteTransactions()
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE (Type = 'I' OR Type = 'R') AND Void != '1' AND PrtFlag != 'Y'";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetInvoicesByShipDate(string shipDate)
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'I' AND PrtFlag = 'Y' AND Locked = '0' AND ShipDate = ?";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString, shipDate);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetInvoicesByShipDate(string startDate, string endDate)
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'I' AND PrtFlag = 'Y' AND Locked = '0' AND ShipDate >= ? AND ShipDate <= ?";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString, startDate, endDate);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetReturnsByShipDate(string shipDate)
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'R' AND PrtFlag = 'Y' AND ShipDate = ?";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString, shipDate);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetReturnsByShipDate(string startDate, string endDate)
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'R' AND PrtFlag = 'Y' AND Locked = '0' AND ShipDate >= ? AND ShipDate <= ?";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString, startDate, endDate);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetAllReturns()
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'R' AND Void != '1'";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetAllOrders()
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'O'";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetOrdersByShipDate(string shipDate)
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'O' AND PrtFlag = 'Y' AND ShipDate = ?";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString, shipDate);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetOrdersByShipDate(string startDate, string endDate)
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'O' AND PrtFlag = 'Y' AND Locked = '0' AND ShipDate >= ? AND ShipDate <= ?";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString, startDate, endDate);
        }

        /// <summary>
        /// Reads only Items, one row per item ordered by item code; totqoh and totwgt here are
        /// Items columns, not TruckItem's.
        /// </summary>
        public async System.Threading.Tasks.Task<List<InventoryStatusDisplay>> GetInventoryStatus()
        {
            var queryString = "select items.itemcode,description,casecnt,stdwgt,totqoh, totwgt from items order by items.itemcode";
            return await conn.QueryAsync<InventoryStatusDisplay>(queryString);
        }

        /// <summary>
        /// ORDER BY cannot take a bound parameter, so sOrderBy is appended as text once
        /// OrderByTerms has accepted it, while the dates are bound. The result has one row per line
        /// of Type 'O' or 'N' headers. A line whose item, header or customer is missing drops out
        /// of the inner joins.
        /// </summary>
        public async System.Threading.Tasks.Task<List<OpenOrderDisplay>> GetOpenOrders(string startDate, string endDate, string sOrderBy)
        {
            var queryString = "select itemcode, description, refno, customercode, name,shipdate,caseordqty, ordqty from items INNER JOIN slslin on slslin.itemid = items.itemid INNER JOIN slshdr on slshdr.slshdrid = slslin.slshdrid INNER JOIN customers on customers.customerid = slshdr.customerid where (slshdr.type = 'O' or slshdr.type = 'N') AND ShipDate >= ? AND ShipDate <= ? Order By " + OrderByTerms(sOrderBy);
            return await conn.QueryAsync<OpenOrderDisplay>(queryString, startDate, endDate);
        }

        /// <summary>
        /// Accepts a comma-separated list of terms and returns the input unchanged. Each term is
        /// one column name made of letters, digits, '_' and '.', optionally followed by ASC or DESC
        /// in any letter case. "itemcode, shipdate desc" passes. "name desc nulls" has three words
        /// and "a-b" has a hyphen, so both throw ArgumentException. A null or empty input becomes
        /// one empty term with no words, so it throws too.
        /// </summary>
        private static string OrderByTerms(string orderBy)
        {
            foreach (var term in (orderBy ?? "").Split(','))
            {
                // Splitting on spaces and tabs with empty entries removed lets extra whitespace
                // between a column and its direction pass.
                var parts = term.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                bool valid = parts.Length >= 1 && parts.Length <= 2
                    && parts[0].All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.')
                    && (parts.Length == 1
                        || parts[1].Equals("ASC", StringComparison.OrdinalIgnoreCase)
                        || parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase));
                if (!valid)
                {
                    throw new ArgumentException("Invalid sort order.", nameof(orderBy));
                }
            }
            // The checked string itself is returned, not a rebuilt one, so its spacing reaches the
            // query as typed.
            return orderBy;
        }



        /// <summary>
        /// One row per SlsPay entry with PayType 'C' on a Type 'P' header, with customer details
        /// joined in. A header with two such payments yields two rows.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Check>> GetAllCashPayments()
        {
            var queryString = "SELECT SlsHdr.*, SlsPay.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN SlsPay ON SlsHdr.SlsHdrId = SlsPay.SlsHdrId JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'P' AND PayType = 'C'";
            return await conn.QueryAsync<Check>(queryString);
        }

        public async System.Threading.Tasks.Task<List<Check>> GetCashPaymentsByShipDate(string shipDate)
        {
            var queryString = "SELECT SlsHdr.*, SlsPay.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN SlsPay ON SlsHdr.SlsHdrId = SlsPay.SlsHdrId JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'P' AND PayType = 'C' AND PrtFlag = 'Y' AND ShipDate = ?";
            return await conn.QueryAsync<Check>(queryString, shipDate);
        }

        public async System.Threading.Tasks.Task<List<Check>> GetCashPaymentsByShipDate(string startDate, string endDate)
        {
            var queryString = "SELECT SlsHdr.*, SlsPay.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN SlsPay ON SlsHdr.SlsHdrId = SlsPay.SlsHdrId JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'P' AND PayType = 'C' AND PrtFlag = 'Y' AND Locked = '0' AND ShipDate >= ? AND ShipDate <=?";
            return await conn.QueryAsync<Check>(queryString, startDate, endDate);
        }

        public async System.Threading.Tasks.Task<List<Check>> GetAllCheckPayments()
        {
            var queryString = "SELECT SlsHdr.*, SlsPay.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN SlsPay ON SlsHdr.SlsHdrId = SlsPay.SlsHdrId JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'P' AND PayType = 'K'";
            return await conn.QueryAsync<Check>(queryString);
        }

        public async System.Threading.Tasks.Task<List<Check>> GetCheckPaymentsByShipDate(string shipDate)
        {
            var queryString = "SELECT SlsHdr.*, SlsPay.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN SlsPay ON SlsHdr.SlsHdrId = SlsPay.SlsHdrId JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'P' AND PayType = 'K' AND PrtFlag = 'Y' AND ShipDate = ?";
            return await conn.QueryAsync<Check>(queryString, shipDate);
        }

        public async System.Threading.Tasks.Task<List<Check>> GetCheckPaymentsByShipDate(string startDate, string endDate)
        {
            var queryString = "SELECT SlsHdr.*, SlsPay.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN SlsPay ON SlsHdr.SlsHdrId = SlsPay.SlsHdrId JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'P' AND PayType = 'K' AND PrtFlag = 'Y' AND Locked = '0' AND ShipDate >= ? AND ShipDate <= ?";
            return await conn.QueryAsync<Check>(queryString, startDate, endDate);
        }

        public async System.Threading.Tasks.Task<List<SlsHdrDisplay>> GetAllPayments()
        {
            var queryString = "SELECT SlsHdr.*, Customers.CustomerId, Customers.CustomerCode, Customers.Name FROM SlsHdr JOIN Customers ON SlsHdr.CustomerId = Customers.CustomerId WHERE Type = 'P'";
            return await conn.QueryAsync<SlsHdrDisplay>(queryString);
        }

        public async System.Threading.Tasks.Task<int> InsertSlsHdrAsync(SlsHdr slshdr)
        {
            return await conn.InsertAsync(slshdr);
        }

        /// <summary>
        /// Inserts the headers inside one transaction but catches each failure, so a failing header
        /// is skipped while the rest commit. The log entry is written after the transaction in any
        /// case; the return value is how many headers were stored.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertSlsHdrTransAsync(List<SlsHdr> slshdrList)
        {
            int count = 0;
            string msg;

            await conn.RunInTransactionAsync(conn =>
            {
                foreach (SlsHdr sh in slshdrList)
                {
                    try
                    {
                        conn.Insert(sh);
                        count++;
                    }
                    catch(Exception e)
                    {
                        msg = e.Message;
                    }
                }
            });
            Log.Information("{@Transactions} added from {PC}", slshdrList, "PC");
            return count;
        }

        /// <summary>
        /// Changes the header's Type to 'I', after which GetAllInvoices and GetSlsHdrInvoicesAsync
        /// list it and the 'O' queries no longer do. Its lines keep the columns they already had.
        /// </summary>
        public async System.Threading.Tasks.Task<int> PickOrder(int slshdrId)
        {
            string queryString = "UPDATE SlsHdr SET Type = 'I' WHERE SlsHdrId = ?";
            Log.Information("Order {SlsHdrId} being picked", slshdrId);
            return await conn.ExecuteAsync(queryString, slshdrId);
        }

        /// <summary>
        /// The byte array is bound as a BLOB; a null array is bound as NULL.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateSignature(int slshdrId, byte[] signature)
        {
            var queryString = $"UPDATE SlsHdr SET Signature = ? WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(queryString, signature, slshdrId);
        }

        /// <summary>
        /// A null ShipDate, PO or comments is stored as an empty string, not NULL.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateSLsHdr(int slshdrId, string shipDate, string PO, string comments)
        {
            var queryString = $"UPDATE SlsHdr SET ShipDate = ?, PO = ?, Comments = ? WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(queryString, shipDate ?? "", PO ?? "", comments ?? "", slshdrId);
        }

        public async System.Threading.Tasks.Task<int> UpdateSLsHdr(int slshdrId, string PO, string comments)
        {
            var queryString = $"UPDATE SlsHdr SET PO = ?, Comments = ? WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(queryString, PO ?? "", comments ?? "", slshdrId);
        }

        public async System.Threading.Tasks.Task<int> UpdateShipAllFlag(int slshdrId)
        {
            var queryString = $"UPDATE SlsHdr SET ShipAllFlag = 'Y' WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(queryString, slshdrId);
        }

        /// <summary>
        /// Sets shipAllFlag on every Control row.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateShipAllFlagControl()
        {
            var queryString = $"UPDATE Control SET shipAllFlag = 'Y'";
            return await conn.ExecuteAsync(queryString);
        }


        /// <summary>
        /// Rounds to cents with midpoints away from zero before storing. 3.125 becomes 3.13, where
        /// banker's rounding would give 3.12, and -3.125 becomes -3.13.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateTrxBalance(int slshdrId, double trxBalance)
        {
            var queryString = $"UPDATE SlsHdr SET TrxBalance = ? WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(queryString, Math.Round(trxBalance, 2, MidpointRounding.AwayFromZero), slshdrId);
        }

        /// <summary>
        /// print true stores PrtFlag 'Y' and false stores 'N'. 'Y' is the value the ship-date,
        /// settlement and lock queries select on.
        /// </summary>
        public async System.Threading.Tasks.Task<int> CompleteTransaction(int slshdrId, bool print)
        {
            string queryString;
            if (print)
            {
                queryString = $"UPDATE SlsHdr SET PrtFlag = 'Y' WHERE SlsHdrId = ?";
            }
            else
            {
                queryString = $"UPDATE SlsHdr SET PrtFlag = 'N' WHERE SlsHdrId = ?";
            }
            return await conn.ExecuteAsync(queryString, slshdrId);
        }

        public async System.Threading.Tasks.Task<int> PrintFailed(int slshdrId)
        {
            string queryString = $"UPDATE SlsHdr SET PrtFlag = 'N' WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(queryString, slshdrId);
        }


        //SlsLin table
        public async System.Threading.Tasks.Task<List<SlsLin>> GetLastSlsLin()
        {
            // Picks the row with the highest SlsLinId; callers use it to log the line just
            // inserted on the synchronous connection. An empty table gives an empty list.
            var queryString = "SELECT * FROM SlsLin WHERE SlsLinId = (SELECT MAX(SlsLinId) FROM SlsLin)";
            return await conn.QueryAsync<SlsLin>(queryString);
        }

        /// <summary>
        /// Reads SortStyle from the first Control row, which must exist. Both the long names ('Item
        /// Code', 'Line #') and the single letters map to a column. Lines are ordered by LineType
        /// first, so LineType 0 lines precede the others, then by that column ascending.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsLin>> GetSlsLinAsync(int slsHdrId)
        {
            string sortQuery = "";
            string sortStyle = "";
            var controls = await GetControlData();
            sortStyle = controls[0].SortStyle;

            if (sortStyle == "Item Code" || sortStyle == "I")
            {
                sortQuery = "Items.ItemCode";
            }
            else if (sortStyle == "Description")
            {
                sortQuery = "Items.Description";
            }
            else if (sortStyle == "Line #" || sortStyle == "L")
            {
                sortQuery = "SlsLin.LineNum";
            }
            else if (sortStyle == "C")
            {
                // CatDesc is the alias the SELECT below gives the category description, and SQLite
                // lets ORDER BY use an alias defined in the same query.
                sortQuery = "CatDesc";
            }
            else if (sortStyle == "B")
            {
                sortQuery = "Items.BinLoc";

            }
            // The LEFT JOINs keep lines whose item or category is missing, with those columns
            // null. SlsLin columns come first, with item code, description, bin location and
            // CatDesc added for display.
            var queryString = "SELECT SlsLin.*, Items.ItemId, Items.ItemCode, Items.Description, Items.BinLoc, ItemCategories.ItemCatId, ItemCategories.Description As CatDesc FROM SlsLin LEFT JOIN Items ON Items.ItemId = SlsLin.ItemId LEFT JOIN ItemCategories ON Items.ItemCatId = ItemCategories.ItemCatId WHERE SlsHdrId = ? ORDER BY LineType," + sortQuery + " ASC";

            return await conn.QueryAsync<SlsLin>(queryString, slsHdrId);
        }

        /// <summary>
        /// Sorted the same way as GetSlsLinAsync(int). Only lines that picked something (PickQty or
        /// CasePickQty above 0) and have a positive ExtPrice are returned; lines priced at 0 or
        /// below are left out.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsLin>> GetSlsLinSuppressZerosAsync(int slsHdrId)
        {
            string sortQuery = "";
            string sortStyle = "";
            var controls = await GetControlData();
            sortStyle = controls[0].SortStyle;

            if (sortStyle == "Item Code" || sortStyle == "I")
            {
                sortQuery = "Items.ItemCode";
            }
            else if (sortStyle == "Description")
            {
                sortQuery = "Items.Description";
            }
            else if (sortStyle == "Line #" || sortStyle == "L")
            {
                sortQuery = "SlsLin.LineNum";
            }
            else if (sortStyle == "C")
            {
                sortQuery = "CatDesc";
            }
            else if (sortStyle == "B")
            {
                sortQuery = "Items.BinLoc";

            }
            var queryString = "SELECT SlsLin.*, Items.ItemId, Items.ItemCode, Items.Description, Items.BinLoc, ItemCategories.ItemCatId, ItemCategories.Description As CatDesc FROM SlsLin LEFT JOIN Items ON Items.ItemId = SlsLin.ItemId LEFT JOIN ItemCategories ON Items.ItemCatId = ItemCategories.ItemCatId WHERE SlsHdrId = ? AND ((Items.Catch = 'C' AND (PickQty > 0 OR CasePickQty > 0) AND GrossWgt > 0 AND ExtPrice > 0) OR ((PickQty > 0 OR CasePickQty > 0) AND ExtPrice > 0)) ORDER BY LineType," + sortQuery + " ASC";

            return await conn.QueryAsync<SlsLin>(queryString, slsHdrId);
        }

        /// <summary>
        /// The sort key comes from the caller instead of Control and can also be a quantity or
        /// price key ('PC', 'CS', 'Ord', 'CaseOrd', 'Price'). Unlike the one-argument overload,
        /// lines are not grouped by LineType first.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsLin>> GetSlsLinAsync(int slsHdrId, string sort)
        {
            string sortQuery = "";
            if(sort == "Item Code" || sort == "I")
            {
                sortQuery = "Items.ItemCode";
            }
            else if (sort == "Description")
            {
                sortQuery = "Items.Description";
            }
            else if (sort == "Line #" || sort == "L")
            {
                sortQuery = "SlsLin.LineNum";
            }
            else if(sort == "C")
            {
                sortQuery = "CatDesc";
            }
            else if (sort == "B")
            {
                sortQuery = "Items.BinLoc";
                
            }
            else if (sort == "PC")
            {
                sortQuery = "PickQty";
            }
            else if (sort == "CS")
            {
                sortQuery = "CasePickQty";
            }
            else if (sort == "Ord")
            {
                sortQuery = "OrdQty";
            }
            else if (sort == "CaseOrd")
            {
                sortQuery = "CaseOrdQty";
            }
            else if (sort == "Price")
            {
                sortQuery = "ExtPrice";
            }

            var queryString = "SELECT SlsLin.*, Items.ItemId, Items.ItemCode, Items.Description, Items.BinLoc, ItemCategories.ItemCatId, ItemCategories.Description AS CatDesc FROM SlsLin LEFT JOIN Items ON Items.ItemId = SlsLin.ItemId LEFT JOIN ItemCategories ON Items.ItemCatId = ItemCategories.ItemCatId WHERE SlsHdrId = ? ORDER BY " + sortQuery + " ASC";

            return await conn.QueryAsync<SlsLin>(queryString, slsHdrId);
        }

        public async System.Threading.Tasks.Task<List<SlsLin>> GetSlsLinAsync(int slsHdrId, string sort, string sortDirection)
        {
            string sortQuery = "";
            if (sort == "Item Code" || sort == "I")
            {
                sortQuery = "Items.ItemCode";
            }
            else if (sort == "Description")
            {
                sortQuery = "Items.Description";
            }
            else if (sort == "Line #" || sort == "L")
            {
                sortQuery = "SlsLin.LineNum";
            }
            else if (sort == "C")
            {
                sortQuery = "CatDesc";
            }
            else if (sort == "B")
            {
                sortQuery = "Items.BinLoc";

            }
            else if (sort == "PC")
            {
                sortQuery = "PickQty";
            }
            else if (sort == "CS")
            {
                sortQuery = "CasePickQty";
            }
            else if (sort == "Ord")
            {
                sortQuery = "OrdQty";
            }
            else if (sort == "CaseOrd")
            {
                sortQuery = "CaseOrdQty";
            }
            else if (sort == "Price")
            {
                sortQuery = "ExtPrice";
            }

            // Only a direction that trims to DESC, in any letter case, sorts descending. Anything
            // else, null included, sorts ascending, so the caller's text never reaches the ORDER
            // BY itself.
            string direction = string.Equals((sortDirection ?? "").Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";

            var queryString = "SELECT SlsLin.*, Items.ItemId, Items.ItemCode, Items.Description, Items.BinLoc, ItemCategories.ItemCatId, ItemCategories.Description AS CatDesc FROM SlsLin LEFT JOIN Items ON Items.ItemId = SlsLin.ItemId LEFT JOIN ItemCategories ON Items.ItemCatId = ItemCategories.ItemCatId WHERE SlsHdrId = ? ORDER BY " + sortQuery + " " + direction;

            return await conn.QueryAsync<SlsLin>(queryString, slsHdrId);
        }

        public async System.Threading.Tasks.Task<List<SlsLin>> GetSlsLinBySlsLinIdAsync(int slslinId)
        {
            var queryString = "SELECT * FROM SlsLin WHERE SlsLinId = ?";
            return await conn.QueryAsync<SlsLin>(queryString, slslinId);
        }

        /// <summary>
        /// All lines of one header for one item; more than one row when the item was entered on
        /// several lines.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsLin>> GetSlsLinBySlsLinByItem(int slsHdrId, int itemId)
        {
            var queryString = "SELECT * FROM SlsLin WHERE SlsHdrId = ? AND ItemId = ?";
            return await conn.QueryAsync<SlsLin>(queryString, slsHdrId, itemId);
        }
  
        public async System.Threading.Tasks.Task<List<SlsLin>> GetAllSlsLin()
        {
            var queryString = "SELECT * FROM SlsLin";
            return await conn.QueryAsync<SlsLin>(queryString);
        }

        public async System.Threading.Tasks.Task<List<SlsLin>> GetSlsLinAsyncInvoices(int slsHdrId)
        {
            var queryString = "SELECT SlsLin.*, Items.ItemId, Items.ItemCode, Items.Description FROM SlsLin LEFT JOIN Items ON Items.ItemId = SlsLin.ItemId WHERE SlsHdrId = ?";
            return await conn.QueryAsync<SlsLin>(queryString, slsHdrId);
        }

        /// <summary>
        /// LineType is compared with '1', so only those lines of the header come back.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsLin>> GetSlsLinAsyncReturns(int slsHdrId)
        {
            var queryString = "SELECT SlsLin.*, Items.ItemId, Items.ItemCode, Items.Description FROM SlsLin LEFT JOIN Items ON Items.ItemId = SlsLin.ItemId WHERE SlsHdrId = ? AND LineType = '1'";
            return await conn.QueryAsync<SlsLin>(queryString, slsHdrId);
        }

        /// <summary>
        /// Async form of the InsertSlsLin overload that takes type. It awaits the item and header
        /// lookups, then inserts on the synchronous connection, so the last step blocks the calling
        /// thread. The item must exist and the header must join to a customer, since items[0] and
        /// slshdr[0] are read.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertSlsLinAsync(int slshdrId, int itemId, double cost, double grossPrice, double extPrice, double centsOff, int casePickQty, int pickQty, double weight, double tare, bool lineType, string type, int lineNum, string unit, string unitType, bool discount)
        {
            List<Items> items = new List<Items>();
            items = await GetItemByItemIdAsync(itemId);
            List<SlsHdr> slshdr = new List<SlsHdr>();
            slshdr = await GetSlsHdrById(slshdrId);
            int caseCnt = 0;

            if (items != null)
            {
                // CaseCnt is copied from the item onto the line at insert time. SlsLinRecalcE and
                // the settlement sums use the line's copy, so a later change to the item's CaseCnt
                // does not reach existing lines.
                caseCnt = items[0].CaseCnt;
            }

            string commandText;
            int lineDiscount = 0;
            if (discount)
            {
                lineDiscount = 1;
            }

            // Lines of a header whose Source is 'PC' also get originalSlsHdrId, taken from that
            // header.
            if (slshdr[0].Source == "PC")
            {
                // type "I" writes casePickQty, pickQty and weight into CasePickQty, PickQty and
                // GrossWgt. Any other type writes the same arguments into CaseOrdQty, OrdQty and
                // EstWgt.
                if (type == "I")
                {
                    // Numbers go into the text with the invariant culture, so the decimal
                    // separator is '.'. ExtPrice is first rounded to two places away from zero, so
                    // 1.125 becomes 1.13. Only unit and unitType are bound as parameters.
                    commandText = "INSERT INTO SlsLin (SlsHdrId, originalSlsHdrId, ItemId, Cost, GrossPrice, ExtPrice, CentsOff, CasePickQty, PickQty, GrossWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + slshdr[0].originalSlsHdrId.ToString() + ", " + itemId.ToString() + ", " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
                }
                else
                {
                    commandText = "INSERT INTO SlsLin (SlsHdrId, originalSlsHdrId, ItemId, Cost, GrossPrice, ExtPrice, CentsOff, CaseOrdQty, OrdQty, EstWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + slshdr[0].originalSlsHdrId.ToString() + ", " + itemId.ToString() + ", " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
                }
            }
            else
            {
                if (type == "I")
                {
                    commandText = "INSERT INTO SlsLin (SlsHdrId, ItemId, Cost, GrossPrice, ExtPrice, CentsOff, CasePickQty, PickQty, GrossWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + itemId.ToString() + ", " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
                }
                else
                {
                    commandText = "INSERT INTO SlsLin (SlsHdrId, ItemId, Cost, GrossPrice, ExtPrice, CentsOff, CaseOrdQty, OrdQty, EstWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + itemId.ToString() + ", " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
                }
            }

            // A null unit or unitType is stored as an empty string; the return value is the number
            // of rows inserted.
            var command = connection.CreateCommand(commandText, unit ?? "", unitType ?? "");
            return command.ExecuteNonQuery();

        }

        /// <summary>
        /// Blocking twin of InsertSlsLinAsync. The lookups run on the thread pool through Task.Run
        /// and are waited on with .Result. Their awaits therefore resume on pool threads, not on
        /// the caller's context, which stays blocked until the insert is done.
        /// </summary>
        public int InsertSlsLin(int slshdrId, int itemId, double cost, double grossPrice, double extPrice, double centsOff, int casePickQty, int pickQty, double weight, double tare, bool lineType, string type, int lineNum, string unit, string unitType, bool discount)
        {
            List<Items> items = new List<Items>();
            items = Task.Run(() => GetItemByItemIdAsync(itemId)).Result;
            List<SlsHdr> slshdr = new List<SlsHdr>();
            slshdr = Task.Run(() => GetSlsHdrById(slshdrId)).Result;
            int caseCnt = 0;

            if (items != null)
            {
                caseCnt = items[0].CaseCnt;
            }

            string commandText;
            int lineDiscount = 0;
            if (discount)
            {
                lineDiscount = 1;
            }

            if (slshdr[0].Source == "PC")
            {
                if (type == "I")
                {
                    commandText = "INSERT INTO SlsLin (SlsHdrId, originalSlsHdrId, ItemId, Cost, GrossPrice, ExtPrice, CentsOff, CasePickQty, PickQty, GrossWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + slshdr[0].originalSlsHdrId.ToString() + ", " + itemId.ToString() + ", " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
                }
                else
                {
                    commandText = "INSERT INTO SlsLin (SlsHdrId, originalSlsHdrId, ItemId, Cost, GrossPrice, ExtPrice, CentsOff, CaseOrdQty, OrdQty, EstWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + slshdr[0].originalSlsHdrId.ToString() + ", " + itemId.ToString() + ", " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
                }
            }
            else
            {
                if (type == "I")
                {
                    commandText = "INSERT INTO SlsLin (SlsHdrId, ItemId, Cost, GrossPrice, ExtPrice, CentsOff, CasePickQty, PickQty, GrossWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + itemId.ToString() + ", " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
                }
                else
                {
                    commandText = "INSERT INTO SlsLin (SlsHdrId, ItemId, Cost, GrossPrice, ExtPrice, CentsOff, CaseOrdQty, OrdQty, EstWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + itemId.ToString() + ", " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
                }
            }

            var command = connection.CreateCommand(commandText, unit ?? "", unitType ?? "");
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Takes originalSlsHdrId from the caller instead of reading the header, and writes that
        /// column in both branches. InsertSlsLinTransAsync uses this overload for lines arriving in
        /// bulk.
        /// </summary>
        public int InsertSlsLin(int slshdrId, int? originalSlsHdrId, int itemId, double cost, double grossPrice, double extPrice, double centsOff, int casePickQty, int pickQty, double weight, double tare, bool lineType, string type, int lineNum, string unit, string unitType, bool discount)
        {
            List<Items> items = new List<Items>();
            items = Task.Run(() => GetItemByItemIdAsync(itemId)).Result;
            int caseCnt = 0;

            if (items != null)
            {
                caseCnt = items[0].CaseCnt;
            }

            string commandText;
            int lineDiscount = 0;
            if (discount)
            {
                lineDiscount = 1;
            }

            if (type == "I")
            {
                commandText = "INSERT INTO SlsLin (SlsHdrId, originalSlsHdrId, ItemId, Cost, GrossPrice, ExtPrice, CentsOff, CasePickQty, PickQty, GrossWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + originalSlsHdrId.ToString() + ", " + itemId.ToString() + ", " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
            }
            else
            {
                commandText = "INSERT INTO SlsLin (SlsHdrId, originalSlsHdrId, ItemId, Cost, GrossPrice, ExtPrice, CentsOff, CaseOrdQty, OrdQty, EstWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + originalSlsHdrId.ToString() + ", " + itemId.ToString() + ", " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
            }

            var command = connection.CreateCommand(commandText, unit ?? "", unitType ?? "");
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes order quantities, pick quantities and PickFlag into the same row, whatever the
        /// type. PickFlag is bound as a parameter, with null stored as an empty string.
        /// </summary>
        public int InsertSlsLin(int slshdrId, int itemId, string pickFlag, double cost, double grossPrice, double extPrice, double centsOff, int ordQty, int caseOrdQty, int casePickQty, int pickQty, double weight, double tare, bool lineType, string type, int lineNum, string unit, string unitType, bool discount)
        {
            List<Items> items = new List<Items>();
            items = Task.Run(() => GetItemByItemIdAsync(itemId)).Result;
            List<SlsHdr> slshdr = new List<SlsHdr>();
            slshdr = Task.Run(() => GetSlsHdrById(slshdrId)).Result;
            int caseCnt = 0;

            if (items != null)
            {
                caseCnt = items[0].CaseCnt;
            }

            string commandText;
            int lineDiscount = 0;
            if (discount)
            {
                lineDiscount = 1;
            }

            if (slshdr[0].Source == "PC")
            {
                commandText = "INSERT INTO SlsLin (SlsHdrId, originalSlsHdrId, ItemId, PickFlag, Cost, GrossPrice, ExtPrice, CentsOff, OrdQty, CaseOrdQty, CasePickQty, PickQty, GrossWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + slshdr[0].originalSlsHdrId.ToString() + ", " + itemId.ToString() + ", ?, " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + ordQty.ToString() + ", " + caseOrdQty.ToString() + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
            }
            else
            {
                commandText = "INSERT INTO SlsLin (SlsHdrId, ItemId, PickFlag, Cost, GrossPrice, ExtPrice, CentsOff, OrdQty, CaseOrdQty, CasePickQty, PickQty, GrossWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + itemId.ToString() + ", ?, " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + ordQty.ToString() + ", " + caseOrdQty.ToString() + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
            }

            var command = connection.CreateCommand(commandText, pickFlag ?? "", unit ?? "", unitType ?? "");
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes the pick columns together with a ReasonId. This overload stores extPrice as
        /// given, without the rounding to cents the other overloads apply.
        /// </summary>
        public int InsertSlsLin(int slshdrId, int itemId, double cost, double grossPrice, double extPrice, double centsOff, int casePickQty, int pickQty, double weight, double tare, bool lineType, int reasonId, int lineNum, string unit, string unitType, bool discount)
        {
            List<Items> items = new List<Items>();
            items = Task.Run(() => GetItemByItemIdAsync(itemId)).Result;
            List<SlsHdr> slshdr = new List<SlsHdr>();
            slshdr = Task.Run(() => GetSlsHdrById(slshdrId)).Result;
            int caseCnt = 0;

            if (items != null)
            {
                caseCnt = items[0].CaseCnt;
            }

            int lineDiscount = 0;
            if (discount)
            {
                lineDiscount = 1;
            }

            string commandText;

            if (slshdr[0].Source == "PC")
            {
                commandText = "INSERT INTO SlsLin (SlsHdrId, originalSlsHdrId, ItemId, Cost, GrossPrice, ExtPrice, CentsOff, CasePickQty, PickQty, GrossWgt, Tare, CaseCnt, LineType, ReasonId, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + slshdr[0].originalSlsHdrId.ToString() + ", " + itemId.ToString() + ", " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + extPrice.ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + reasonId.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
            }
            else
            {
                commandText = "INSERT INTO SlsLin (SlsHdrId, ItemId, Cost, GrossPrice, ExtPrice, CentsOff, CasePickQty, PickQty, GrossWgt, Tare, CaseCnt, LineType, ReasonId, LineNum, Discount, Unit, UnitType) VALUES(" + slshdrId.ToString() + ", " + itemId.ToString() + ", " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + extPrice.ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + reasonId.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?)";
            }

            var command = connection.CreateCommand(commandText, unit ?? "", unitType ?? "");
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Widest overload: it writes order and pick quantities, PickFlag and the two promo flags,
        /// with every text value bound and null stored as ''. CopyTransaction copies lines through
        /// it.
        /// </summary>
        public int InsertSlsLin(int slshdrId, int itemId, string pickFlag, double cost, double grossPrice, double extPrice, double centsOff, int ordQty, int caseOrdQty, int casePickQty, int pickQty, double weight, double tare, bool lineType, string type, int lineNum, string unit, string unitType, string promoPrcFlag, string promoShowCents, bool discount)
        {
            List<Items> items = new List<Items>();
            items = Task.Run(() => GetItemByItemIdAsync(itemId)).Result;
            List<SlsHdr> slshdr = new List<SlsHdr>();
            slshdr = Task.Run(() => GetSlsHdrById(slshdrId)).Result;
            int caseCnt = 0;

            if (items != null)
            {
                caseCnt = items[0].CaseCnt;
            }

            string commandText;
            int lineDiscount = 0;
            if (discount)
            {
                lineDiscount = 1;
            }

            if (slshdr[0].Source == "PC")
            {
                commandText = "INSERT INTO SlsLin (SlsHdrId, originalSlsHdrId, ItemId, PickFlag, Cost, GrossPrice, ExtPrice, CentsOff, OrdQty, CaseOrdQty, CasePickQty, PickQty, GrossWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType, PromoPrcFlag, PromoShowCents) VALUES(" + slshdrId.ToString() + ", " + slshdr[0].originalSlsHdrId.ToString() + ", " + itemId.ToString() + ", ?, " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + ordQty.ToString() + ", " + caseOrdQty.ToString() + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?, ?, ?)";
            }
            else
            {
                commandText = "INSERT INTO SlsLin (SlsHdrId, ItemId, PickFlag, Cost, GrossPrice, ExtPrice, CentsOff, OrdQty, CaseOrdQty, CasePickQty, PickQty, GrossWgt, Tare, CaseCnt, LineType, LineNum, Discount, Unit, UnitType, PromoPrcFlag, PromoShowCents) VALUES(" + slshdrId.ToString() + ", " + itemId.ToString() + ", ?, " + cost.ToString(CultureInfo.InvariantCulture) + ", " + grossPrice.ToString(CultureInfo.InvariantCulture) + ", " + Math.Round(extPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + ", " + centsOff.ToString(CultureInfo.InvariantCulture) + ", " + ordQty.ToString() + ", " + caseOrdQty.ToString() + ", " + casePickQty.ToString() + ", " + pickQty.ToString() + ", " + weight.ToString(CultureInfo.InvariantCulture) + ", " + tare.ToString(CultureInfo.InvariantCulture) + ", " + caseCnt.ToString() + ", " + lineType.ToString() + ", " + lineNum.ToString() + ", " + lineDiscount.ToString() + ", ?, ?, ?, ?)";
            }

            var command = connection.CreateCommand(commandText, pickFlag ?? "", unit ?? "", unitType ?? "", promoPrcFlag ?? "", promoShowCents ?? "");
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes order-side columns: caseOrdQty to CaseOrdQty, pickQty to OrdQty and weight to
        /// EstWgt, along with the price fields and Discount as 0 or 1. It runs through QueryAsync,
        /// so the returned list is empty rather than a count.
        /// </summary>
        public async System.Threading.Tasks.Task<List<int>> UpdateSlsLinAsync(int slslinId, double extPrice, double centsOff, int caseOrdQty, int pickQty, double weight, double grossPrice, double tare, bool discount)
        {
            string queryString;
            int lineDiscount = 0;
            if (discount)
            {
                lineDiscount = 1;
            }
            queryString = "UPDATE SlsLin SET ExtPrice = '" + extPrice.ToString(CultureInfo.InvariantCulture) + "', CentsOff = '" + centsOff.ToString(CultureInfo.InvariantCulture) + "', CaseOrdQty = '" + caseOrdQty.ToString() + "', OrdQty = '" + pickQty.ToString() + "', EstWgt = '" + weight.ToString(CultureInfo.InvariantCulture) + "', GrossPrice = '" + grossPrice.ToString(CultureInfo.InvariantCulture) + "', Tare = '" + tare.ToString(CultureInfo.InvariantCulture) + "', Discount = '" + lineDiscount.ToString() + "' WHERE SlsLinId = '" + slslinId.ToString() + "'";

            var command = new SQLiteCommand(connection);
            command.CommandText = queryString;

            return await conn.QueryAsync<int>(queryString);
        }

        /// <summary>
        /// For transactionType "O", the quantities and weight go to CaseOrdQty, OrdQty and EstWgt;
        /// for any other type they go to CasePickQty, PickQty and GrossWgt. Numbers are formatted
        /// with the invariant culture. Returns the rows changed, 0 for an unknown id.
        /// </summary>
        public int UpdateSlsLin(string transactionType, int slslinId, double extPrice, double centsOff, int casePickQty, int pickQty, double weight, double grossPrice, double tare, bool discount)
        {
            string commandText;
            int lineDiscount = 0;
            if (discount)
            {
                lineDiscount = 1;
            }
            if (transactionType == "O")
            {
                commandText = "UPDATE SlsLin SET ExtPrice = '" + extPrice.ToString(CultureInfo.InvariantCulture) + "', CentsOff = '" + centsOff.ToString(CultureInfo.InvariantCulture) + "', CaseOrdQty = '" + casePickQty.ToString() + "', OrdQty = '" + pickQty.ToString() + "', EstWgt = '" + weight.ToString(CultureInfo.InvariantCulture) + "', GrossPrice = '" + grossPrice.ToString(CultureInfo.InvariantCulture) + "', Tare = '" + tare.ToString(CultureInfo.InvariantCulture) + "', Discount = '" + lineDiscount.ToString() + "' WHERE SlsLinId = '" + slslinId.ToString() + "'";
            }
            else
            {
                commandText = "UPDATE SlsLin SET ExtPrice = '" + extPrice.ToString(CultureInfo.InvariantCulture) + "', CentsOff = '" + centsOff.ToString(CultureInfo.InvariantCulture) + "', CasePickQty = '" + casePickQty.ToString() + "', PickQty = '" + pickQty.ToString() + "', GrossWgt = '" + weight.ToString(CultureInfo.InvariantCulture) + "', GrossPrice = '" + grossPrice.ToString(CultureInfo.InvariantCulture) + "', Tare = '" + tare.ToString(CultureInfo.InvariantCulture) + "', Discount = '" + lineDiscount.ToString() + "' WHERE SlsLinId = '" + slslinId.ToString() + "'";
            }

            var command = new SQLiteCommand(connection) { CommandText = commandText };
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes the pick columns and ReasonId together with prices and Discount on one line.
        /// </summary>
        public int UpdateSlsLin(string transactionType, int slslinId, double extPrice, double centsOff, int casePickQty, int pickQty, double weight, double grossPrice, double tare, int reasonId, bool discount)
        {
            int lineDiscount = 0;
            if (discount)
            {
                lineDiscount = 1;
            }
            string commandText = "UPDATE SlsLin SET ExtPrice = '" + extPrice.ToString(CultureInfo.InvariantCulture) + "', CentsOff = '" + centsOff.ToString(CultureInfo.InvariantCulture) + "', CasePickQty = '" + casePickQty.ToString() + "', PickQty = '" + pickQty.ToString() + "', GrossWgt = '" + weight.ToString(CultureInfo.InvariantCulture) + "', GrossPrice = '" + grossPrice.ToString(CultureInfo.InvariantCulture) + "', Tare = '" + tare.ToString(CultureInfo.InvariantCulture) + "', ReasonId = '" + reasonId.ToString() + "', Discount = '" + lineDiscount.ToString() + "' WHERE SlsLinId = '" + slslinId.ToString() + "'";

            var command = new SQLiteCommand(connection) { CommandText = commandText };
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Stores extPrice as passed, without the rounding that InsertSlsLin and UpdateTrxBalance
        /// apply.
        /// </summary>
        public async System.Threading.Tasks.Task<List<int>> UpdateSlsLinExtPrice(int slslinId, double extPrice)
        {
            string queryString;

            queryString = "UPDATE SlsLin SET extPrice = ? WHERE SlsLinId = ?";
            

            return await conn.QueryAsync<int>(queryString, extPrice, slslinId);

        }

        /// <summary>
        /// Recomputes ExtPrice for a line whose UnitType is not 'E' as (GrossPrice − centsOff) ×
        /// (GrossWgt − Tare), reading NULLs as 0. Example: price 4.00, cents off 0.25, gross 20 and
        /// tare 2 give 3.75 × 18 = 67.5. A line of UnitType 'E' is left to SlsLinRecalcE. A NULL
        /// UnitType matches neither method, since != 'E' is not true for NULL.
        /// </summary>
        public async System.Threading.Tasks.Task<List<int>> SlsLinRecalc(int slslinId)
        {
            string queryString;

            queryString = "UPDATE SlsLin SET extPrice = (ifnull(GrossPrice, 0) - ifnull(centsOff, 0)) * (ifnull(GrossWgt, 0) - ifnull(Tare, 0)) WHERE SlsLinId = ? AND UnitType != 'E'";

            return await conn.QueryAsync<int>(queryString, slslinId);
        }

        /// <summary>
        /// Computes (GrossPrice − centsOff) × (CasePickQty × caseCnt + pickQty), with a NULL
        /// caseCnt taken as 1 and the other NULLs as 0. Example: 3.75 × (2 × 12 + 3) = 3.75 × 27 =
        /// 101.25. Only pick quantities count; order quantities have no effect.
        /// </summary>
        public async System.Threading.Tasks.Task<List<int>> SlsLinRecalcE(int slslinId)
        {
            string queryString;

            queryString = "UPDATE SlsLin SET extPrice = (ifnull(GrossPrice, 0) - ifnull(centsOff, 0)) * ((ifnull(CasePickQty, 0) * ifnull(caseCnt, 1)) + ifnull(pickQty, 0)) WHERE SlsLinId = ? AND UnitType = 'E'";

            return await conn.QueryAsync<int>(queryString, slslinId);
        }

        /// <summary>
        /// Sets TrxBalance to the absolute value of the sum of the header's ExtPrice. Lines of 100
        /// and -30 give 70, and lines summing to -70 also give 70. A header with no lines gets
        /// NULL. No rounding is applied here, and it should follow the line recalcs so it sums the
        /// new prices.
        /// </summary>
        public async System.Threading.Tasks.Task<List<int>> SlsHdrRecalc(int slshdrId)
        {
            string queryString;

            queryString = "UPDATE SlsHdr SET TrxBalance = (SELECT abs(SUM(extPrice)) FROM SlsLin WHERE SlsHdr.SlsHdrId = SlsLin.SlsHdrId) WHERE SlsHdrId = ?";

            return await conn.QueryAsync<int>(queryString, slshdrId);
        }

        /// <summary>
        /// Zeroes ExtPrice on every line of the header; a following SlsHdrRecalc then sets
        /// TrxBalance to 0.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateSlsLinBalance(int slshdrId)
        {
            string queryString;

            queryString = $"UPDATE SlsLin SET ExtPrice = '0.00' WHERE SlsHdrId = ?";

            return await conn.ExecuteAsync(queryString, slshdrId);
        }

        public async System.Threading.Tasks.Task<int> UpdateSlsLinPromoPrcFlag(string promoPrcFlag, int slsLinId)
        {
            string queryString;
            queryString = "UPDATE SlsLin SET PromoPrcFlag = ? WHERE SlsLinId = ?";
            return await conn.ExecuteAsync(queryString, promoPrcFlag ?? "", slsLinId);
        }

        public async System.Threading.Tasks.Task<int> UpdateSlsLinPromoShowCents(string promoShowCents, int slsLinId)
        {
            string queryString;
            queryString = "UPDATE SlsLin SET PromoShowCents = ? WHERE SlsLinId = ?";
            return await conn.ExecuteAsync(queryString, promoShowCents ?? "", slsLinId);
        }

        public async System.Threading.Tasks.Task<int> UpdatePrtFlag(int slshdrId)
        {
            string queryString;

            queryString = $"UPDATE SlsHdr SET PrtFlag = 'N' WHERE SlsHdrId = ?";

            return await conn.ExecuteAsync(queryString, slshdrId);
        }

        /// <summary>
        /// For every item, copies totQoh and totWeight from its TruckItem row into StartQoh and
        /// WgtOH. An item with no TruckItem row gets NULL in both, because its subqueries return
        /// nothing.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateItemStartValues()
        {
            string queryString;

            queryString = $"UPDATE Items Set StartQoh = (select totQoh from TruckItem where itemid = Items.ItemId), WgtOH = (select totWeight from TruckItem where itemid = Items.ItemId)";

            return await conn.ExecuteAsync(queryString);
        }

        /// <summary>
        /// Resets the header to unprinted first, then marks all its lines unpicked. The count
        /// returned is of lines changed, not of the header update.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdatePickFlag(int slshdrId)
        {
            string queryString;

            queryString = $"UPDATE SlsLin SET PickFlag = 'N' WHERE SlsHdrId = ?";

            await UpdatePrtFlag(slshdrId);

            return await conn.ExecuteAsync(queryString, slshdrId);
        }

        public async System.Threading.Tasks.Task<int> UpdatePromptFlag(int slslinId)
        {
            var queryString = $"UPDATE SlsLin SET PromptFlag = 1 WHERE SlsLinId = ?";
            return await conn.ExecuteAsync(queryString, slslinId);
        }

        public async System.Threading.Tasks.Task<int> PickItem(int slslinId)
        {
            var queryString = $"UPDATE SlsLin SET PickFlag = 'Y' WHERE SlsLinId = ?";
            return await conn.ExecuteAsync(queryString, slslinId);
        }

        /// <summary>
        /// Inserts lines one at a time through the blocking overload that takes originalSlsHdrId,
        /// with no enclosing transaction, so lines inserted before a failure stay. For "O" it
        /// passes the order quantities, which that overload writes to the order columns; for any
        /// other type it passes the pick quantities. ExtPrice is rounded here and again in the
        /// overload, which gives the same value.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertSlsLinTransAsync(List<SlsLin> slslinList, string transactionType)
        {
            int count = 0;
            foreach (SlsLin sl in slslinList)
            {
                try
                {
                    bool lineType;
                    if (sl.LineType == 0)
                    {
                        lineType = false;
                    }
                    else
                    {
                        lineType = true;
                    }
                    try
                    {
                        bool discount = false;
                        if (sl.Discount == 1)
                        {
                            discount = true;
                        }
                        if (transactionType == "O")
                        {
                            InsertSlsLin(sl.SlsHdrId, sl.originalSlsHdrId, sl.ItemId, sl.Cost, sl.GrossPrice, Math.Round(sl.ExtPrice, 2, MidpointRounding.AwayFromZero), sl.CentsOff, sl.CaseOrdQty, sl.OrdQty, sl.GrossWgt, sl.Tare, lineType, transactionType, sl.LineNum, sl.Unit, sl.UnitType, discount);
                        }
                        else
                        {
                            InsertSlsLin(sl.SlsHdrId, sl.originalSlsHdrId, sl.ItemId, sl.Cost, sl.GrossPrice, Math.Round(sl.ExtPrice, 2, MidpointRounding.AwayFromZero), sl.CentsOff, sl.CasePickQty, sl.PickQty, sl.GrossWgt, sl.Tare, lineType, transactionType, sl.LineNum, sl.Unit, sl.UnitType, discount);
                        }
                        // The newest line is re-read only for the log entry. count rises only
                        // after the insert returned without throwing, so the total is the lines
                        // actually stored.
                        var lineItem = await GetLastSlsLin();
                        Log.Information("Item added to SlsLin {@LineItem} from {PC}", lineItem, "PC");
                        count++;
                    }
                    catch (Exception e)
                    {
                        // A failing line is logged with its exception and skipped, and the loop
                        // goes on with the next line.
                        Log.Error("There was an {@Error} adding {@LineItem} to SlsLin from {PC}", e, sl, "PC");
                    }
                }
                catch (Exception e)
                {
                }
            }
            return count;
        }

        public async System.Threading.Tasks.Task<int> InsertSlsPayTransAsync(List<SlsPay> slspayList)
        {
            int count = 0;
            foreach (SlsPay sp in slspayList)
            {
                try
                {
                    try
                    {
                        // Formats PayAmt with the device's current culture before the insert, so
                        // 12.5 becomes "$12.50" and 7 becomes "$7.00" where '.' is the decimal
                        // separator.
                        sp.PayAmtDisplay = string.Format("${0:0.00}", sp.PayAmt);
                        await InsertSlsPay(sp);
                        var lineItem = await GetLastSlsPay();
                        Log.Information("Item added to SlsPay {@LineItem} from {PC}", lineItem, "PC");
                    }
                    catch
                    {

                    }
                    // count rises after the inner try whether or not the insert succeeded, so the
                    // return value is the number of payments processed.
                    count++;
                }
                catch (Exception e)
                {
                }
            }
            return count;
        }


        /// <summary>
        /// Deletes by the primary key of the passed object's mapped type.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DeleteSlsLinAsync(object slslin)
        {
            return await conn.DeleteAsync(slslin);
        }

        public int DeleteSlsLin(int slslinId)
        {
            string commandText = "Delete FROM SlsLin WHERE SlsLinId ='" + slslinId.ToString() + "'";

            var command = new SQLiteCommand(connection) { CommandText = commandText };

            return command.ExecuteNonQuery();
        }


        // SlsPay table
        public async System.Threading.Tasks.Task<int> DeleteSlsPayAsync(int slsPayId)
        {
            string query = "DELETE FROM SlsPay WHERE SlsPayId = ?";
            return await conn.ExecuteAsync(query, slsPayId);
        }

        public async System.Threading.Tasks.Task<int> DeleteSlsPayBySlsHdrId(int slshdrId)
        {
            string query = "DELETE FROM SlsPay WHERE SlsHdrId = ?";
            return await conn.ExecuteAsync(query, slshdrId);
        }

        public async System.Threading.Tasks.Task<List<SlsPay>> GetAllSlsPay()
        {
            var queryString = "SELECT * FROM SlsPay";
            return await conn.QueryAsync<SlsPay>(queryString);
        }

        /// <summary>
        /// Creates the SlsPay table if missing before reading, so a database that never held a
        /// payment returns an empty list instead of a missing-table error.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsPay>> GetSlsPayBySlshdrId(int slshdrId)
        {
            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<SlsPay>();
            });

            var queryString = "SELECT * FROM SlsPay WHERE SlsHdrId = ?";
            return await conn.QueryAsync<SlsPay>(queryString, slshdrId);
        }

        public async System.Threading.Tasks.Task<List<SlsPay>> GetSlsPayBySlsPayId(int slsPayId)
        {
            var queryString = "SELECT * FROM SlsPay WHERE SlsPayId = ?";
            return await conn.QueryAsync<SlsPay>(queryString, slsPayId);
        }

        /// <summary>
        /// The payment with the highest SlsPayId; InsertSlsPayTransAsync reads it right after
        /// InsertSlsPay to log the new row.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SlsPay>> GetLastSlsPay()
        {
            var queryString = "SELECT * FROM SlsPay WHERE SlsPayId = (SELECT MAX(SlsPayId) FROM SlsPay)";
            return await conn.QueryAsync<SlsPay>(queryString);
        }

        public async System.Threading.Tasks.Task<int> InsertSlsPay(SlsPay slsPay)
        {
            return await conn.InsertAsync(slsPay);
        }

        /// <summary>
        /// PayAmt and CheckNum are written into the text, PayAmt with the invariant culture.
        /// payType, docNo and payAmtDisplay are bound, with null stored as ''. The update runs on
        /// the synchronous connection, so it has finished by the time the method returns.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateSlsPay(int slsPayId, string payType, double payAmt, string docNo, int checkNumInt, string payAmtDisplay)
        {
            string commandText = "UPDATE SlsPay SET PayType = ?, PayAmt = '" + payAmt.ToString(CultureInfo.InvariantCulture) + "', DocNo = ?, CheckNum = '" + checkNumInt.ToString() + "', PayAmtDisplay = ? WHERE SlsPayId = '" + slsPayId.ToString() + "'";

            var command = connection.CreateCommand(commandText, payType ?? "", docNo ?? "", payAmtDisplay ?? "");
            return command.ExecuteNonQuery();
        }


        //Surcharges table
        public async System.Threading.Tasks.Task<int> ClearSurchargesAsync()
        {
            return await conn.DeleteAllAsync<Surcharges>();
        }

        public async System.Threading.Tasks.Task<List<Surcharges>> GetSurcharges()
        {
            var queryString = "SELECT * FROM Surcharges";
            return await conn.QueryAsync<Surcharges>(queryString);
        }

        /// <summary>
        /// A null id is bound as NULL and matches no row, so the list is empty; SetSurcharge and
        /// ApplySurcharge then return 0.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Surcharges>> GetSurchargeById(int? surchargeId)
        {
            var queryString = "SELECT * FROM Surcharges WHERE surchargeId = ?";
            return await conn.QueryAsync<Surcharges>(queryString, surchargeId);
        }

        /// <summary>
        /// Replace-all refresh. SetSurcharge and ApplySurcharge look surcharges up here and write
        /// nothing once a customer's surchargeId is no longer present.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertSurchargesAsync(List<Surcharges> surcharges)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<Surcharges>();
                ClearSurchargesAsync().Wait();
                foreach (Surcharges i in surcharges)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        //Reason table
        public async System.Threading.Tasks.Task<int> ClearReasonsAsync()
        {
            return await conn.DeleteAllAsync<Reason>();
        }

        /// <summary>
        /// Ordered by ReasonCode. Failures go to StatusMessage with an empty list, as in
        /// GetAllItemsAsync.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Reason>> GetReasonsAsync()
        {
            try
            {
                return await conn.Table<Reason>().OrderBy(x => x.ReasonCode).ToListAsync();
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
            }
            return new List<Reason>();
        }

        public async System.Threading.Tasks.Task<List<Reason>> GetReasonByReasonId(int reasonId)
        {
            var queryString = "SELECT * FROM Reason WHERE ReasonId = ?";
            return await conn.QueryAsync<Reason>(queryString, reasonId);
        }

        /// <summary>
        /// Replace-all refresh. GetSettleReturnsbyItem counts only lines whose ReasonId belongs to
        /// a Reason with UpdateInventory 1, so changing reasons here changes those totals.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertReasonsAsync(List<Reason> reasons)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<Reason>();
                ClearReasonsAsync().Wait();
                foreach (Reason i in reasons)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        // Salesmen table

        public async System.Threading.Tasks.Task<int> ClearSalesmenAsync()
        {
            return await conn.DeleteAllAsync<Salesmen>();
        }

        public async System.Threading.Tasks.Task<List<Salesmen>> GetSalesmanById(int salesmanId)
        {
            var queryString = "SELECT * FROM Salesmen WHERE SalesmanId = ?";
            return await conn.QueryAsync<Salesmen>(queryString, salesmanId);
        }

        public async System.Threading.Tasks.Task<int> InsertSalesmenAsync(List<Salesmen> salesmen)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<Salesmen>();
                ClearSalesmenAsync().Wait();
                foreach (Salesmen i in salesmen)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        public async System.Threading.Tasks.Task<int> DeleteAllSlsSerAsync()
        {
            var queryString = "DELETE FROM SlsSer";
            return await conn.ExecuteAsync(queryString);
        }

        /// <summary>
        /// Removes the barcode from every transaction holding it; DeleteSlsSerItemFromTransaction
        /// narrows the delete to one header and item.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DeleteSlsSerAsync(string barcode)
        {
            var queryString = "DELETE FROM SlsSer WHERE Barcode = ?";
            return await conn.ExecuteAsync(queryString, barcode);
        }

        public async System.Threading.Tasks.Task<int> DeleteSlsSerItemFromTransaction(int slshdrId, int itemId)
        {
            var queryString = "DELETE FROM SlsSer WHERE SlsHdrId = ? AND ItemId = ?";
            return await conn.ExecuteAsync(queryString, slshdrId,itemId);
        }

        public async System.Threading.Tasks.Task<List<SlsSer>> GetSlsSer(int slshdrId, string barcode)
        {
            var queryString = "SELECT * FROM SlsSer WHERE SlsHdrId = ? AND Barcode = ?";
            return await conn.QueryAsync<SlsSer>(queryString, slshdrId, barcode);
        }

        public async System.Threading.Tasks.Task<List<SlsSer>> GetSlsSerByBarcode(string barcode)
        {
            var queryString = "SELECT * FROM SlsSer WHERE Barcode = ?";
            return await conn.QueryAsync<SlsSer>(queryString, barcode);
        }

        public async System.Threading.Tasks.Task<List<SlsSer>> GetSlsSerByItemIdAsync(int itemId)
        {
            var queryString = "SELECT * FROM SlsSer WHERE ItemId = ?";
            return await conn.QueryAsync<SlsSer>(queryString, itemId);
        }

        public async System.Threading.Tasks.Task<List<SlsSer>> GetSlsSerByItemIdAsync(int slshdrId, int itemId)
        {
            var queryString = "SELECT * FROM SlsSer WHERE SlsHdrId = ? AND ItemId = ?";
            return await conn.QueryAsync<SlsSer>(queryString, slshdrId, itemId);
        }

        public async System.Threading.Tasks.Task<List<SlsSer>> GetSlsSerBySlshdrId(int slshdrId)
        {
            var queryString = "SELECT * FROM SlsSer WHERE SlsHdrId = ?";
            return await conn.QueryAsync<SlsSer>(queryString, slshdrId);
        }

        /// <summary>
        /// Writes each SlsSer back by primary key and returns the total rows changed. The log entry
        /// states that the rows were copied after a void.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateSlsSer(List<SlsSer> barcodes)
        {
            Log.Information("Barcodes copied to new transaction {@SlsSers} after {Void}", barcodes, "void");
            return await conn.UpdateAllAsync(barcodes);
        }

        public async System.Threading.Tasks.Task<int> InsertSlsSerAsync(SlsSer slsSer)
        {
            return await conn.InsertAsync(slsSer);
        }

        public async System.Threading.Tasks.Task<List<SlsSer>> GetAllSlsSer()
        {
            var queryString = "SELECT * FROM SlsSer";
            return await conn.QueryAsync<SlsSer>(queryString);
        }

        /// <summary>
        /// Sets PcQty and PcWgt on the barcode's row within one header. It runs an UPDATE through
        /// QueryAsync, so the list returned is empty.
        /// </summary>
        public async System.Threading.Tasks.Task<List<int>> UpdateSlsSerPcValues(int slshdrid, string barcode, int PcQty, double PcWgt)
        {
            string queryString;

            queryString = "UPDATE SlsSer SET PcQty = ?, PcWgt = ? WHERE SlsHdrId = ? and barcode = ?";

            return await conn.QueryAsync<int>(queryString, PcQty, PcWgt, slshdrid, barcode);
        }

        public int DeleteBrokenCase(string barcode)
        {
            string commandText = "Delete FROM BrokenCase WHERE Barcode = ?";

            var command = connection.CreateCommand(commandText, barcode ?? "");

            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes BrokenCase rows whose RemQty is 0 or less. With UpdateBrokenCaseRemQtyValues
        /// lowering RemQty by one per call, a row at 1 drops to 0 and is deleted by the next call
        /// here.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DeleteBrokenCasesUsed()
        {
            var queryString = "Delete FROM BrokenCase WHERE RemQty <= 0";

            return await conn.ExecuteAsync(queryString);
        }

        /// <summary>
        /// Decrements in SQL, so two calls lower RemQty by two. RemQty can go below 0 here, and
        /// DeleteBrokenCasesUsed removes such rows as well.
        /// </summary>
        public async System.Threading.Tasks.Task<List<int>> UpdateBrokenCaseRemQtyValues(int itemid, string barcode)
        {
            string queryString;

            queryString = "UPDATE BrokenCase SET RemQty = RemQty - 1 WHERE ItemId = ? and barcode = ?";

            return await conn.QueryAsync<int>(queryString, itemid, barcode);
        }

        public async System.Threading.Tasks.Task<int> InsertBrokenCaseAsync(BrokenCase brokenCase)
        {
            return await conn.InsertAsync(brokenCase);
        }

        public async System.Threading.Tasks.Task<List<BrokenCase>> GetBrokenCaseByBarcode(string barcode)
        {
            var queryString = "SELECT * FROM BrokenCase WHERE Barcode = ?";
            return await conn.QueryAsync<BrokenCase>(queryString, barcode);
        }


        //Terms table
        public async System.Threading.Tasks.Task<int> ClearTermsAsync()
        {
            return await conn.DeleteAllAsync<Terms>();
        }

        public async System.Threading.Tasks.Task<List<Terms>> GetAllTerms()
        {
            var queryString = "SELECT * FROM Terms";
            return await conn.QueryAsync<Terms>(queryString);
        }

        public async System.Threading.Tasks.Task<List<Terms>> GetTermsById(int termsId)
        {
            var queryString = "SELECT * FROM Terms WHERE TermsId = ?";
            return await conn.QueryAsync<Terms>(queryString, termsId);
        }

        public async System.Threading.Tasks.Task<int> InsertTermsAsync(List<Terms> terms)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<Terms>();
                ClearTermsAsync().Wait();
                foreach (Terms i in terms)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        //TruckItem table
        public async System.Threading.Tasks.Task<int> ClearTruckItemsAsync()
        {
            return await conn.DeleteAllAsync<TruckItem>();
        }

        public async System.Threading.Tasks.Task<List<TruckItem>> GetTruckItemData(int itemId)
        {
            var queryString = "SELECT * FROM TruckItem WHERE ItemId = ?";
            return await conn.QueryAsync<TruckItem>(queryString, itemId);
        }

        /// <summary>
        /// Replace-all refresh of truck stock. UpdateItemStartValues and GetAllItemsWithCategory
        /// read TruckItem, so they see the new values only after this runs.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertTruckItemsAsync(List<TruckItem> truckItems)
        {
            int count = 0;

            await conn.RunInTransactionAsync(conn =>
            {
                conn.CreateTable<TruckItem>();
                ClearTruckItemsAsync().Wait();
                foreach (TruckItem i in truckItems)
                {
                    try
                    {
                        conn.Insert(i);
                        count++;
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
            return count;
        }

        /// <summary>
        /// Adds one TruckItem row without clearing the table, unlike the list overload above.
        /// </summary>
        public async System.Threading.Tasks.Task<int> InsertTruckItemsAsync(TruckItem truckItem)
        {
            return await conn.InsertAsync(truckItem);
        }

        /// <summary>
        /// Overwrites totQoh and totWeight with the given values rather than adjusting them.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateTruckItem(int itemId, int totQoh, double totWeight)
        {
            var queryString = $"UPDATE TruckItem SET totQoh = ?, totWeight = ? WHERE itemId = ?";
            return await conn.ExecuteAsync(queryString, totQoh, totWeight, itemId);
        }

        /// <summary>
        /// Returns the units of one item on printed, non-void Type 'I' headers, counting each line
        /// as CasePickQty × CaseCnt + PickQty. A line of 2 cases of 12 plus 3 loose counts as 27.
        /// CaseCnt is the value stored on the line at insert.
        /// </summary>
        public async System.Threading.Tasks.Task<int> GetSettleSalesbyItem(int ItemId)
        {
            var queryString = "SELECT sum((CasePickQty * CaseCnt) + PickQty) from SlsLin where SlsHdrId in (Select slshdrid from slshdr where Type = 'I' AND Void != '1' AND PrtFlag = 'Y') and ItemId = ?";
            return await conn.ExecuteScalarAsync<int>(queryString, ItemId);
        }

        /// <summary>
        /// Same unit count over printed, non-void Type 'R' headers, limited to lines whose ReasonId
        /// belongs to a Reason with UpdateInventory 1; lines with other reasons are not counted.
        /// </summary>
        public async System.Threading.Tasks.Task<int> GetSettleReturnsbyItem(int ItemId)
        {
            var queryString = "SELECT sum((CasePickQty * CaseCnt) + PickQty) from SlsLin where ReasonId in (select ReasonId from Reason where UpdateInventory = 1) and SlsHdrId in (Select slshdrid from slshdr where Type = 'R' AND Void != '1' AND PrtFlag = 'Y') and ItemId = ?";
            return await conn.ExecuteScalarAsync<int>(queryString, ItemId);
        }

        public async System.Threading.Tasks.Task<int> GetSettleInvbyItem(int ItemId)
        {
            var queryString = "SELECT sum((CasePickQty * CaseCnt) + PickQty) from SlsLin where SlsHdrId in (Select slshdrid from slshdr where Type = 'I' AND Void != '1' AND PrtFlag = 'Y') and ItemId = ?";
            return await conn.ExecuteScalarAsync<int>(queryString, ItemId);
        }

        public async System.Threading.Tasks.Task<List<SlsDiscounts>> GetSettleDiscounts()
        {
            // Lists every line with a nonzero centsoff on printed, non-void Type 'I' headers, with
            // customer and item details, ordered by customer code. A line whose item or customer
            // is missing drops out of the comma joins.
            var queryString = "SELECT Refno, customercode, name, itemcode, description, grossprice, centsoff from slshdr,slslin, customers, items where slslin.slshdrid = slshdr.slshdrid and customers.customerid = slshdr.customerid and items.itemid = slslin.itemid and slslin.centsoff != 0.00 and slshdr.type = 'I' and slshdr.PrtFlag = 'Y' and slshdr.Void != 1 order by customercode";
            return await conn.QueryAsync<SlsDiscounts>(queryString);
        }

    }
}
