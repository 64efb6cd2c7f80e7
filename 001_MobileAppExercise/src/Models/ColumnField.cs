using System.Collections.Generic;

namespace MobileAppExercise.Models
{
    /// <summary>
    /// A field an invoice style can print as a column: Map is the Columns.uniqueFieldName it
    /// stands for, Title its heading, Size its width in characters (14 dots each) and Truncate
    /// the most characters of the value printed.
    /// </summary>
    public class ColumnField
    {
        public string Map { get; set; }
        public string Title { get; set; }
        public int Size { get; set; }
        public int Truncate { get; set; }

        public List<ColumnField> FieldList()
        {
            return new List<ColumnField>
            {
                new ColumnField { Map = "[ItemCode]", Title = "Item", Size = 8, Truncate = 8 },
                new ColumnField { Map = "[Description20]", Title = "Description", Size = 21, Truncate = 20 },
                new ColumnField { Map = "[Description30]", Title = "Description", Size = 31, Truncate = 30 },
                new ColumnField { Map = "[Upc]", Title = "UPC", Size = 13, Truncate = 12 },
                new ColumnField { Map = "[CasePickQty]", Title = "Cs", Size = 4, Truncate = 4 },
                new ColumnField { Map = "[PickQty]", Title = "Qty", Size = 5, Truncate = 5 },
                new ColumnField { Map = "[ExtPrice]", Title = "Amount", Size = 10, Truncate = 10 },
                new ColumnField { Map = "[calcTotOrdQty]", Title = "Ord", Size = 5, Truncate = 5 },
                new ColumnField { Map = "[calcTotPickQty]", Title = "Qty", Size = 5, Truncate = 5 },
                new ColumnField { Map = "[calcNetWgt]", Title = "Net Wgt", Size = 8, Truncate = 8 },
                new ColumnField { Map = "[calcNetPrc]", Title = "Net Prc", Size = 8, Truncate = 8 },
                new ColumnField { Map = "[calcPrice]", Title = "Price", Size = 8, Truncate = 8 },
                new ColumnField { Map = "[calcCents]", Title = "Cents", Size = 6, Truncate = 6 },
                new ColumnField { Map = "[calcPriceUOM]", Title = "UM", Size = 3, Truncate = 2 }
            };
        }
    }
}
