/*
 * SQLite table holding only an auto-incremented PartnerLogId.
 */
using SQLite;

namespace MobileAppExercise.Models
{
    [Table("PartnerLog")]
    public class PartnerLog
    {
        [PrimaryKey, AutoIncrement]
        public int PartnerLogId { get; set; }
    }
}
