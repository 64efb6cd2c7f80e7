/*
 * Checks that Start of Day, run after activation, returns to the transactions page, stamps a sync
 * time and fills customers, items and invoice styles.
 */
using MobileAppExercise.Views;
using Xunit;

namespace MobileAppExercise.Tests
{
    public class SyncTests
    {
        [Fact]
        public void Start_of_day_downloads_every_table_and_returns_to_the_transactions()
        {
            TestDevice.StartOfDay();

            Assert.IsType<TransactionsPage>(TestDevice.Top);
            // A set LastSyncTime shows the control row was written after the download finished.
            Assert.NotNull(TestDevice.Query(repo => repo.GetControlData())[0].LastSyncTime);
            Assert.Equal(3, TestDevice.Query(repo => repo.GetAllCustomers()).Count);
            Assert.Equal(3, TestDevice.Query(repo => repo.GetAllItemsWithCategory()).Count);
            Assert.NotEmpty(TestDevice.Query(repo => repo.GetInvoiceStyles()));
        }
    }
}
