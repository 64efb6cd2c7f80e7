namespace MobileAppExercise.Models
{
    /// <summary>
    /// One choice in the inventory type popups ("Receive", "Adjustment", "Physical Count",
    /// "Transfer In", "Transfer Out").
    /// </summary>
    public class InventoryTransaction
    {
        public string Type { get; set; }
    }
}
