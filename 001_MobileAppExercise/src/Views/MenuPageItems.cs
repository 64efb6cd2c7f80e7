using MobileAppExercise.Models;

namespace MobileAppExercise.Views
{
    /// <summary>
    /// The ids MainPage.NavigateFromMenu switches on. They carry the values of the MenuItemType
    /// that MenuPage sends for the same page.
    /// </summary>
    public enum MenuPageItems
    {
        Browse = MenuItemType.Transactions,
        Customers = MenuItemType.Customers,
        BagHeader = MenuItemType.Items,
        Feed = MenuItemType.Orders,
        Settings = MenuItemType.Settings,
        Sync = MenuItemType.Sync,
        Reports = MenuItemType.Reports
    }
}
