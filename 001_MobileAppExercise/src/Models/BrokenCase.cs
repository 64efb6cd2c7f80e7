/*
 * SQLite row recording a remaining quantity per item and barcode, keyed by an auto-incremented
 * BrokenCaseId.
 */
using SQLite;

namespace MobileAppExercise.Models
{
    [Table("BrokenCase")]
    public class BrokenCase
    {
        [PrimaryKey, AutoIncrement]
        public int BrokenCaseId { get; set; }
        public int ItemId { get; set; }
        public string Barcode { get; set; }
        public int RemQty { get; set; }
    }
}
