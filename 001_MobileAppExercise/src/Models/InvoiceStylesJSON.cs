/*
 * Deserialization shapes for the invoice styles response. Root carries one style's flags and its
 * Columns list, and Column mirrors the fields of the Columns table. Unlike InvoiceStyles, Root has
 * no SigLine or ThankYou, so those values never come from this shape.
 */
using System.Collections.Generic;

namespace MobileAppExercise.Models
{
    /// <summary>
    /// The shape of GET invoiceStyles: each style with its columns.
    /// </summary>
    public class InvoiceStylesJSON
    {
        public class Column
        {
            public int invoiceStyleId { get; set; }
            public string fieldName { get; set; }
            public string uniqueFieldName { get; set; }
            public int fieldSequence { get; set; }
            public string fieldLabel { get; set; }
            public string fieldAlignment { get; set; }
        }

        public class Root
        {
            public int invoiceStyleId { get; set; }
            public string invoiceStyleName { get; set; }
            public bool showBarcodes { get; set; }
            public bool showChainComments { get; set; }
            public bool showComments { get; set; }
            public bool showCustComments { get; set; }
            public bool showDisclaimer { get; set; }
            public bool casePricing { get; set; }
            /// <summary>
            /// Each Column repeats its style's invoiceStyleId; the draft printer sorts columns by
            /// fieldSequence, not by their list order.
            /// </summary>
            public List<Column> Columns { get; set; }
        }
    }
}
