using SQLite;

namespace MobileAppExercise.Models
{
    /// <summary>
    /// ChainItem is the chain's own code (UPC) for the item.
    /// </summary>
    [Table("ChainItems")]
    public class ChainItems
    {
        public int ChainId { get; set; }
        public int ItemId { get; set; }
        public string ChainItem { get; set; }
    }
}
