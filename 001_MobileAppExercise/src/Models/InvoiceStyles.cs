/*
 * SQLite invoice style keyed by invoiceStyleId. The draft printer reads showBarcodes, the three
 * comment flags and casePricing. It prints a signature line only when SigLine is 1 and a thank-you
 * only when ThankYou is 1.
 */
using SQLite;

namespace MobileAppExercise.Models
{
    [Table("InvoiceStyles")]
    public class InvoiceStyles
    {
        [PrimaryKey]
        public int invoiceStyleId { get; set; }
        public string invoiceStyleName { get; set; }
        public bool showBarcodes { get; set; }
        public bool showChainComments { get; set; }
        public bool showComments { get; set; }
        public bool showCustComments { get; set; }
        public bool showDisclaimer { get; set; }
        public bool casePricing { get; set; }
        public int SigLine { get; set; }
        public int ThankYou { get; set; }
    }
}
