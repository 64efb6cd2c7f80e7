/** Set-up Sqlite database, called from the constructor and get data from database and return data sets **/
using MobileAppExercise.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SQLite;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileAppExercise
{
    public partial class ItemsRepository
    {
        #region SearchHistory function

        /// <summary>
        /// Get four most recent search history.
        /// </summary>
        /// <returns>Search history.</returns>
        public async Task<List<SearchHistory>> GetSearchHistoryAsync()
        {
            var db = conn;
            // Sorting by SearchId in descending order puts the newest entries first, because
            // InsertSearchHistoryAsync always assigns an ID one higher than the current maximum.
            return await db.Table<SearchHistory>().OrderByDescending(c => c.SearchId).Take(4).ToListAsync();
        }

        /// <summary>
        /// Assigns the next ID itself before inserting: an empty table gives 1, and a current
        /// highest ID of 7 gives 8. It returns the count of rows that InsertAsync added.
        /// </summary>
        public async Task<int> InsertSearchHistoryAsync(SearchHistory searchHistory)
        {
            var db = conn;
            // Get search id.
            var searchhist = await db.Table<SearchHistory>().OrderByDescending(c => c.SearchId).Take(1).ToListAsync();

            if (searchhist.Count == 0)
            {
                searchHistory.SearchId = 1;
            }
            else
            {
                searchHistory.SearchId = searchhist[0].SearchId + 1;
            }

            return await db.InsertAsync(searchHistory);
        }

        #endregion

        #region PartnerLog function

        public async Task<List<PartnerLog>> GetPartnerLogAsync()
        {
            var db = conn;
            // Returns every row in table order, with no sorting.
            return await db.Table<PartnerLog>().ToListAsync();
        }

        public async Task<int> InsertPartnerLogAsync(PartnerLog partnerLog)
        {
            var db = conn;
            return await db.InsertAsync(partnerLog);
        }

        public async Task<int> UpdatePartnerLogAsync(PartnerLog partnerLog)
        {
            var db = conn;
            return await db.UpdateAsync(partnerLog);
        }

        public async Task<int> DeletePartnerLogAsync(PartnerLog partnerLog)
        {
            var db = conn;
            return await db.DeleteAsync(partnerLog);
        }

        #endregion

        #region Control function

        public async Task<Control> GetMACAddressData()
        {
            // Returns the first Control row, or null when the table is empty.
            return (await GetControlData()).FirstOrDefault();
        }

        public async Task<int> UpdateControlZPLLogo(string zpl)
        {
            var db = conn;
            // Has no WHERE clause, so every Control row gets the new logo; the ? parameter binds
            // zpl, and the result is the count of rows changed.
            return await db.ExecuteAsync("UPDATE Control Set logoZPL = ?", zpl);
        }

        public async Task<int> DeleteControlAsync(Control control)
        {
            var db = conn;
            return await db.DeleteAsync(control);
        }

        #endregion

        /// <summary>
        /// The item a scanned barcode names: by its UPC, else by the chain's item code; null if none.
        /// </summary>
        public async Task<Items> GetItemByBarcode(string barcode)
        {
            List<Items> found = await GetItemByUpc(barcode);
            if (found.Count == 0)
            {
                // The chain lookup runs only when no item matches the UPC directly.
                List<ChainItems> chainItems = await GetChainItemByUpc(barcode);
                if (chainItems.Count > 0)
                    found = await GetItemByItemIdAsync(chainItems[0].ItemId);
            }
            // Returns null when neither lookup finds an item.
            return found.FirstOrDefault();
        }
    }
}
