/*
 * SQLite row of a customer's par for one item with a sequence number; custParId is not
 * auto-incremented.
 */
using SQLite;

namespace MobileAppExercise.Models
{
    [Table("CustPar")]
    public class CustPar
    {
        [PrimaryKey]
        public int custParId { get; set; }
        public int customerId { get; set; }
        public int itemId { get; set; }
        public int par { get; set; }
        public int seqNo { get; set; }
    }
}
