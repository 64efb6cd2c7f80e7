// Stand-in for Syncfusion.Pdf (namespace Syncfusion.Pdf.Grid): a table filled from a DataTable
// (a header row of column names, then one row per data row), drawn with PDFsharp row by row; a row
// that does not fit on the page goes whole to the top of the next page (added if needed).
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Grid
{
    public class PdfGrid
    {
        private object dataSource;

        public PdfGrid()
        {
            Columns = new PdfGridColumnCollection();
            Headers = new PdfGridRowCollection();
            Rows = new PdfGridRowCollection();
            Style = new PdfGridStyle();
        }

        public object DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                dataSource = value;
                // Any value other than a DataTable throws InvalidCastException in this stub, while
                // Syncfusion's PdfGrid also accepts other sources, such as lists of objects.
                var table = (DataTable)value;
                Columns.List.Clear();
                Headers.List.Clear();
                Rows.List.Clear();
                foreach (DataColumn column in table.Columns)
                {
                    Columns.List.Add(new PdfGridColumn());
                }
                Headers.List.Add(new PdfGridRow(table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in table.Rows)
                {
                    Rows.List.Add(new PdfGridRow(row.ItemArray.Select(v => v.ToString())));
                }
            }
        }

        // Rows are never split, whatever this says.
        public bool AllowRowBreakAcrossPages { get; set; } = true;
        public PdfGridColumnCollection Columns { get; }
        public PdfGridRowCollection Headers { get; }
        public PdfGridRowCollection Rows { get; }
        public PdfGridStyle Style { get; }

        public PdfLayoutResult Draw(PdfPage page, PointF location)
        {
            return Draw(page, location, new PdfGridLayoutFormat());
        }

        // Paginate, the only layout there is, moves to the next page when a row does not fit.
        public PdfLayoutResult Draw(PdfPage page, PointF location, PdfGridLayoutFormat format)
        {
            float[] widths = ColumnWidths(page.GetClientSize().Width - location.X);
            float padding = Style.CellPadding.All;
            float pageHeight = page.GetClientSize().Height;
            var current = page;
            float top = location.Y;
            float y = top;
            foreach (var row in Headers.List.Concat(Rows.List))
            {
                var font = row.CellStyle.Font ?? PdfFont.Default;
                var cells = new List<List<string>>();
                for (int i = 0; i < widths.Length; i++)
                {
                    cells.Add(current.Graphics.Wrap(row.Values[i], font, widths[i] - 2 * padding));
                }
                float height = cells.Max(c => c.Count) * font.Height + 2 * padding;
                if (y > 0 && y + height > pageHeight)
                {
                    current = current.Next();
                    top = 0;
                    y = 0;
                }
                DrawRow(current.Graphics, row, cells, font, widths, location.X, y, height, padding);
                y += height;
            }
            return new PdfLayoutResult(current, new RectangleF(location.X, top, widths.Sum(), y - top));
        }

        // Columns without a set width share what is left of the page's width.
        private float[] ColumnWidths(float available)
        {
            float set = Columns.List.Where(c => c.IsWidthSet).Sum(c => c.Width);
            int unset = Columns.List.Count(c => !c.IsWidthSet);
            float share = unset == 0 ? 0 : (available - set) / unset;
            return Columns.List.Select(c => c.IsWidthSet ? c.Width : share).ToArray();
        }

        private void DrawRow(PdfGraphics graphics, PdfGridRow row, List<List<string>> cells, PdfFont font,
            float[] widths, float left, float y, float height, float padding)
        {
            float x = left;
            for (int i = 0; i < widths.Length; i++)
            {
                if (row.Style.BackgroundBrush != null)
                {
                    graphics.DrawRectangle(row.Style.BackgroundBrush, new RectangleF(x, y, widths[i], height));
                }
                for (int line = 0; line < cells[i].Count; line++)
                {
                    graphics.DrawText(cells[i][line], font, Columns[i].Format.Alignment, x + padding,
                        y + padding + line * font.Height, widths[i] - 2 * padding);
                }
                x += widths[i];
            }
            var borders = row.CellStyle.Borders;
            x = left;
            for (int i = 0; i < widths.Length; i++)
            {
                float right = x + widths[i];
                graphics.DrawLine(borders.Top, new PointF(x, y), new PointF(right, y));
                graphics.DrawLine(borders.Bottom, new PointF(x, y + height), new PointF(right, y + height));
                graphics.DrawLine(borders.Left, new PointF(x, y), new PointF(x, y + height));
                graphics.DrawLine(borders.Right, new PointF(right, y), new PointF(right, y + height));
                x = right;
            }
        }
    }

    public class PdfGridColumnCollection
    {
        internal readonly List<PdfGridColumn> List = new List<PdfGridColumn>();

        public PdfGridColumn this[int index] => List[index];
    }

    public class PdfGridColumn
    {
        private float width;

        public float Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
                IsWidthSet = true;
            }
        }

        public PdfStringFormat Format { get; } = new PdfStringFormat();

        internal bool IsWidthSet { get; private set; }
    }

    public class PdfGridRowCollection
    {
        internal readonly List<PdfGridRow> List = new List<PdfGridRow>();

        public PdfGridRow this[int index] => List[index];
        public int Count => List.Count;
    }

    public class PdfGridRow
    {
        internal PdfGridRow(IEnumerable<string> values)
        {
            Values = values.ToArray();
        }

        internal string[] Values { get; }
        internal PdfGridCellStyle CellStyle { get; private set; } = new PdfGridCellStyle();
        public PdfGridRowStyle Style { get; } = new PdfGridRowStyle();

        public void ApplyStyle(PdfGridCellStyle cellStyle)
        {
            CellStyle = cellStyle;
        }
    }

    public class PdfGridRowStyle
    {
        public PdfBrush BackgroundBrush { get; set; }
    }

    public class PdfGridCellStyle
    {
        public PdfBorders Borders { get; } = new PdfBorders();
        public PdfFont Font { get; set; }
    }

    // Each side starts as a black line, Syncfusion's default.
    public class PdfBorders
    {
        public PdfPen All
        {
            set
            {
                Left = value;
                Right = value;
                Top = value;
                Bottom = value;
            }
        }

        public PdfPen Left { get; set; } = PdfPens.Black;
        public PdfPen Right { get; set; } = PdfPens.Black;
        /// <summary>
        /// Top is internal in this stub, so outside code can set the top side only through All. In
        /// Syncfusion, Top is public like Left, Right and Bottom.
        /// </summary>
        internal PdfPen Top { get; set; } = PdfPens.Black;
        public PdfPen Bottom { get; set; } = PdfPens.Black;
    }

    public class PdfGridStyle
    {
        public PdfPaddings CellPadding { get; } = new PdfPaddings();
    }

    public class PdfPaddings
    {
        public float All { get; set; } = 0.5f;
    }

    public class PdfGridLayoutFormat
    {
        public PdfLayoutType Layout { get; set; }
    }
}
