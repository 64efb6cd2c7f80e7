/*
 * SQLite chain row keyed by ChainId, which is not auto-incremented; the draft printer reads
 * InvoiceStyle, Comments and SuppressZeros from it.
 */
using SQLite;

namespace MobileAppExercise.Models
{
    [Table("Chains")]
    public class Chains
    {
        [PrimaryKey]
        public int ChainId { get; set; }
        public string Name { get; set; }
        public int InvoiceStyle { get; set; }
        public string Comments { get; set; }
        public bool SuppressZeros { get; set; }
    }
}
