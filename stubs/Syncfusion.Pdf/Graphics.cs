// Stand-in for Syncfusion.Pdf (namespace Syncfusion.Pdf.Graphics): colours, brushes, pens, fonts,
// text elements and layout results, drawn with PDFsharp. Times Roman is drawn with Liberation Serif
// and the default font (Helvetica 8) with Liberation Sans, read from /usr/share/fonts.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    /// <summary>
    /// Syncfusion's PdfColor exposes A, R, G and B publicly; here they are internal and serve only
    /// the conversion to a PDFsharp colour.
    /// </summary>
    public struct PdfColor
    {
        public PdfColor(byte red, byte green, byte blue)
            : this(255, red, green, blue)
        {
        }

        internal PdfColor(byte alpha, byte red, byte green, byte blue)
        {
            A = alpha;
            R = red;
            G = green;
            B = blue;
        }

        internal byte A { get; }
        internal byte R { get; }
        internal byte G { get; }
        internal byte B { get; }

        internal XColor ToXColor()
        {
            return XColor.FromArgb(A, R, G, B);
        }
    }

    public abstract class PdfBrush
    {
        internal abstract XBrush ToXBrush();
    }

    public class PdfSolidBrush : PdfBrush
    {
        private readonly PdfColor color;

        public PdfSolidBrush(PdfColor color)
        {
            this.color = color;
        }

        internal override XBrush ToXBrush()
        {
            return new XSolidBrush(color.ToXColor());
        }
    }

    public class PdfPen
    {
        public PdfPen(PdfColor color)
        {
            Color = color;
        }

        /// <summary>
        /// Syncfusion's PdfPen has a public Color and Width; this stub keeps the colour internal
        /// and always draws 1 point wide, which is Syncfusion's default width for a pen made from a
        /// colour.
        /// </summary>
        internal PdfColor Color { get; }

        internal XPen ToXPen()
        {
            return new XPen(Color.ToXColor(), 1);
        }
    }

    public static class PdfPens
    {
        public static PdfPen Black => new PdfPen(new PdfColor(0, 0, 0));
        public static PdfPen Transparent => new PdfPen(new PdfColor(0, 0, 0, 0));
    }

    public enum PdfFontFamily
    {
        TimesRoman
    }

    public enum PdfFontStyle
    {
        Regular = 0,
        Bold = 1
    }

    public abstract class PdfFont
    {
        static PdfFont()
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new LiberationFontResolver();
            }
        }

        internal PdfFont(string family, float size, PdfFontStyle style)
        {
            XFont = new XFont(family, size, style == PdfFontStyle.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
        }

        // Syncfusion's font for text elements and grid cells that are given none: Helvetica 8.
        internal static PdfFont Default => new PdfStandardFont("Liberation Sans", 8, PdfFontStyle.Regular);

        /// <summary>
        /// Syncfusion's PdfFont offers Height, Size and Style publicly; this stub keeps the
        /// PDFsharp font and its height internal, so app code cannot read a font's metrics.
        /// </summary>
        internal XFont XFont { get; }
        internal float Height => (float)XFont.GetHeight();
    }

    public class PdfStandardFont : PdfFont
    {
        public PdfStandardFont(PdfFontFamily fontFamily, float size)
            : this(fontFamily, size, PdfFontStyle.Regular)
        {
        }

        // TimesRoman, the only family the app names, is drawn with the Times-metric Liberation Serif.
        public PdfStandardFont(PdfFontFamily fontFamily, float size, PdfFontStyle style)
            : base("Liberation Serif", size, style)
        {
        }

        internal PdfStandardFont(string family, float size, PdfFontStyle style)
            : base(family, size, style)
        {
        }
    }

    // Maps "Liberation Serif" bold to LiberationSerif-Bold.ttf and so on, found under /usr/share/fonts.
    internal class LiberationFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return new FontResolverInfo(familyName.Replace(" ", "") + (bold ? "-Bold" : "-Regular"));
        }

        public byte[] GetFont(string faceName)
        {
            string[] files = Directory.GetFiles("/usr/share/fonts", faceName + ".ttf", SearchOption.AllDirectories);
            if (files.Length == 0)
            {
                throw new FileNotFoundException(faceName + ".ttf is not under /usr/share/fonts (Debian package fonts-liberation2)");
            }
            return File.ReadAllBytes(files[0]);
        }
    }

    public enum PdfTextAlignment
    {
        Left,
        Center,
        Right
    }

    public class PdfStringFormat
    {
        public PdfTextAlignment Alignment { get; set; }
    }

    public enum PdfLayoutType
    {
        Paginate
    }

    public class PdfLayoutResult
    {
        internal PdfLayoutResult(PdfPage page, RectangleF bounds)
        {
            Page = page;
            Bounds = bounds;
        }

        public PdfPage Page { get; }
        public RectangleF Bounds { get; }
    }

    public class PdfGraphics
    {
        private readonly PdfPage page;

        internal PdfGraphics(PdfPage page)
        {
            this.page = page;
        }

        public void DrawRectangle(PdfBrush brush, RectangleF rectangle)
        {
            page.Canvas.DrawRectangle(brush.ToXBrush(), rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        public void DrawLine(PdfPen pen, PointF point1, PointF point2)
        {
            if (pen.Color.A == 0)
            {
                return;
            }
            page.Canvas.DrawLine(pen.ToXPen(), point1.X, point1.Y, point2.X, point2.Y);
        }

        // One line of black text whose top is at y, aligned within [x, x + width].
        internal void DrawText(string line, PdfFont font, PdfTextAlignment alignment, float x, float y, float width)
        {
            if (line.Length == 0)
            {
                return;
            }
            float left = x;
            if (alignment != PdfTextAlignment.Left)
            {
                float free = width - MeasureWidth(line, font);
                left += alignment == PdfTextAlignment.Center ? free / 2 : free;
            }
            page.Canvas.DrawString(line, font.XFont, XBrushes.Black, left, y, XStringFormats.TopLeft);
        }

        internal float MeasureWidth(string text, PdfFont font)
        {
            return (float)page.Canvas.MeasureString(text, font.XFont).Width;
        }

        // Splits text at its line breaks, then wraps each paragraph at spaces to fit width.
        internal List<string> Wrap(string text, PdfFont font, float width)
        {
            var lines = new List<string>();
            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                string[] words = paragraph.Split(' ');
                string line = words[0];
                for (int i = 1; i < words.Length; i++)
                {
                    string candidate = line + " " + words[i];
                    if (words[i].Length > 0 && line.Trim().Length > 0 && MeasureWidth(candidate, font) > width)
                    {
                        lines.Add(line);
                        line = words[i];
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                lines.Add(line);
            }
            return lines;
        }
    }

    public class PdfTextElement
    {
        private readonly string text;

        public PdfTextElement(string text)
        {
            this.text = text;
        }

        public PdfTextElement(string text, PdfFont font)
        {
            this.text = text;
            Font = font;
        }

        public PdfFont Font { get; set; }
        public PdfStringFormat StringFormat { get; set; }

        // Wraps the text to the rectangle's width and draws the lines that fit its height; a line that
        // would cross the bottom of the page goes to the top of the next page (added if needed).
        public PdfLayoutResult Draw(PdfPage page, RectangleF layoutRectangle)
        {
            var font = Font ?? PdfFont.Default;
            var alignment = StringFormat == null ? PdfTextAlignment.Left : StringFormat.Alignment;
            List<string> lines = page.Graphics.Wrap(text, font, layoutRectangle.Width);
            float lineHeight = font.Height;
            float pageHeight = page.GetClientSize().Height;
            var current = page;
            float top = layoutRectangle.Y;
            float y = top;
            float used = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                if (i > 0 && layoutRectangle.Height > 0 && used + lineHeight > layoutRectangle.Height)
                {
                    break;
                }
                if (y > 0 && y + lineHeight > pageHeight)
                {
                    current = current.Next();
                    top = 0;
                    y = 0;
                }
                current.Graphics.DrawText(lines[i], font, alignment, layoutRectangle.X, y, layoutRectangle.Width);
                y += lineHeight;
                used += lineHeight;
            }
            return new PdfLayoutResult(current, new RectangleF(layoutRectangle.X, top, layoutRectangle.Width, y - top));
        }
    }
}
