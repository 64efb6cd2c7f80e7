using SQLite;

namespace MobileAppExercise.Models
{
    /// <summary>
    /// A serial number scanned on an inventory transaction line.
    /// </summary>
    [Table("InvSer")]
    public class InvSer
    {
        [PrimaryKey, AutoIncrement]
        public int InvSerId { get; set; }
        public int InvTrxId { get; set; }
        public int ItemId { get; set; }
        public int TruckRteWhseId { get; set; }
        public int ToTruckRteWhseId { get; set; }
        public string Type { get; set; }
        public int PcQty { get; set; }
        public string Serial { get; set; }
    }
}
