using SQLite;

namespace MobileAppExercise.Models
{
    /// <summary>
    /// One printed column of an invoice style; uniqueFieldName names the ColumnField it prints.
    /// </summary>
    [Table("Columns")]
    public class Columns
    {
        public int invoiceStyleId { get; set; }
        public string fieldName { get; set; }
        public string uniqueFieldName { get; set; }
        public int fieldSequence { get; set; }
        public string fieldLabel { get; set; }
        public string fieldAlignment { get; set; }
    }
}
