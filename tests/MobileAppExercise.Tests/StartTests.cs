/*
 * Checks that a fresh device, once activated, shows the transactions page inside AppShell, stores
 * the typed truck code and keeps the typed base URL.
 */
using MobileAppExercise.Views;
using Xamarin.Forms;
using Xunit;

namespace MobileAppExercise.Tests
{
    public class StartTests
    {
        [Fact]
        public void The_app_starts_on_the_login_page_and_activation_leads_to_the_transactions()
        {
            TestDevice.Activate();

            Assert.IsType<AppShell>(Application.Current.MainPage);
            Assert.IsType<TransactionsPage>(TestDevice.Top);
            var control = TestDevice.Query(repo => repo.GetControlData())[0];
            Assert.Equal("T01", control.TruckCode);
            // Compared with the exact text typed at login, trailing slash included.
            Assert.Equal(StandInServer.Url + "/api/", Application.Current.Properties["baseUrl"]);
        }
    }
}
