/*
 * Menu destinations numbered 0 (Home) to 9 (Sync) in declared order, so reordering them changes
 * their numbers.
 */
namespace MobileAppExercise.Models
{
    public enum MenuItemType
    {
        Home,
        Transactions,
        Inventory,
        Settlement,
        Reports,
        Customers,
        Items,
        Settings,
        Orders,
        Sync
    }
}
