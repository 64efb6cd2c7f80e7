/** Set-up Sqlite database, called from the constructor and get data from database and return data sets **/
using MobileAppExercise.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SQLite;
using System.Threading.Tasks;
using Xamarin.Forms;
using MobileAppExercise.Views;

namespace MobileAppExercise
{
    /// <summary>
    /// Holds only the path; every method opens its own SQLiteAsyncConnection, so no connection
    /// state is shared between calls.
    /// </summary>
    public class ItemsRepository
    {
        string _dbPath;

        public string StatusMessage { get; set; }

        public ItemsRepository(string dbPath)
        {
            _dbPath = dbPath;
        }

        #region SearchHistory function

        /// <summary>
        /// Get four most recent search history.
        /// </summary>
        /// <returns>Search history.</returns>
        public async Task<List<SearchHistory>> GetSearchHistoryAsync()
        {
            var db = new SQLiteAsyncConnection(_dbPath);
            return await db.Table<SearchHistory>().OrderByDescending(c => c.SearchId).Take(4).ToListAsync();
        }

        public async Task<int> InsertSearchHistoryAsync(SearchHistory searchHistory)
        {
            var db = new SQLiteAsyncConnection(_dbPath);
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
            var db = new SQLiteAsyncConnection(_dbPath);
            return await db.Table<PartnerLog>().ToListAsync();
        }

        public async Task<int> InsertPartnerLogAsync(PartnerLog partnerLog)
        {
            var db = new SQLiteAsyncConnection(_dbPath);
            return await db.InsertAsync(partnerLog);
        }

        public async Task<int> UpdatePartnerLogAsync(PartnerLog partnerLog)
        {
            var db = new SQLiteAsyncConnection(_dbPath);
            return await db.UpdateAsync(partnerLog);
        }

        public async Task<int> DeletePartnerLogAsync(PartnerLog partnerLog)
        {
            var db = new SQLiteAsyncConnection(_dbPath);
            return await db.DeleteAsync(partnerLog);
        }

        #endregion

        #region Control function

        /// <summary>
        /// App inserts a Control row only when this returns none.
        /// </summary>
        public async Task<List<Control>> GetControlData()
        {
            var db = new SQLiteAsyncConnection(_dbPath);
            return await db.Table<Control>().ToListAsync();
        }

        public async Task<Control> GetMACAddressData()
        {
            // Returns the first Control row, or null when the table is empty.
            return (await GetControlData()).FirstOrDefault();
        }

        public async Task<int> InsertControlAsync(Control control)
        {
            var db = new SQLiteAsyncConnection(_dbPath);
            return await db.InsertAsync(control);
        }

        public async Task<int> UpdateControlAsync(Control control)
        {
            var db = new SQLiteAsyncConnection(_dbPath);
            return await db.UpdateAsync(control);
        }

        public async Task<int> UpdateControlZPLLogo(string zpl)
        {
            var db = new SQLiteAsyncConnection(_dbPath);
            // There is no WHERE clause, so this sets logoZPL on every Control row and returns the
            // number of rows changed.
            return await db.ExecuteAsync("UPDATE Control Set logoZPL = ?", zpl);
        }

        public async Task<int> DeleteControlAsync(Control control)
        {
            var db = new SQLiteAsyncConnection(_dbPath);
            return await db.DeleteAsync(control);
        }

        #endregion
    }
}
