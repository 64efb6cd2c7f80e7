// Stand-in for Syncfusion.Pdf (namespace Syncfusion.Pdf): the document, its pages and its saving,
// drawn with PDFsharp. Pages are A4 portrait with 40 pt margins, Syncfusion's defaults; drawing
// coordinates start at the top left of the area inside the margins.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    public enum PdfPageOrientation
    {
        Portrait
    }

    public class PdfPageSettings
    {
        public PdfPageOrientation Orientation { get; set; }
    }

    public class PdfDocument
    {
        internal readonly PdfSharp.Pdf.PdfDocument Document = new PdfSharp.Pdf.PdfDocument();

        public PdfDocument()
        {
            PageSettings = new PdfPageSettings();
            Pages = new PdfPageCollection(this);
        }

        public PdfPageSettings PageSettings { get; }
        public PdfPageCollection Pages { get; }

        public void Save(Stream stream)
        {
            foreach (var page in Pages.List)
            {
                page.EndDrawing();
            }
            Document.Save(stream, false);
        }

        public void Close(bool completely)
        {
            Document.Dispose();
        }
    }

    public class PdfPageCollection
    {
        private readonly PdfDocument document;
        internal readonly List<PdfPage> List = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            this.document = document;
        }

        public PdfPage Add()
        {
            var page = new PdfPage(document);
            List.Add(page);
            return page;
        }

        // The page after the given one, added when the given one is the last: where layout continues.
        internal PdfPage After(PdfPage page)
        {
            int index = List.IndexOf(page);
            return index + 1 < List.Count ? List[index + 1] : Add();
        }
    }

    public class PdfPage
    {
        private const float Width = 595;
        private const float Height = 842;
        private const float Margin = 40;

        private readonly PdfDocument document;
        private readonly PdfSharp.Pdf.PdfPage page;
        private XGraphics canvas;

        internal PdfPage(PdfDocument document)
        {
            this.document = document;
            page = document.Document.AddPage();
            page.Width = XUnit.FromPoint(Width);
            page.Height = XUnit.FromPoint(Height);
            Graphics = new PdfGraphics(this);
        }

        public PdfGraphics Graphics { get; }

        public SizeF GetClientSize()
        {
            return new SizeF(Width - 2 * Margin, Height - 2 * Margin);
        }

        internal XGraphics Canvas
        {
            get
            {
                if (canvas == null)
                {
                    canvas = XGraphics.FromPdfPage(page);
                    canvas.TranslateTransform(Margin, Margin);
                }
                return canvas;
            }
        }

        internal PdfPage Next()
        {
            return document.Pages.After(this);
        }

        // Writes what was drawn into the page's content; drawing again later appends to it.
        internal void EndDrawing()
        {
            if (canvas != null)
            {
                canvas.Dispose();
                canvas = null;
            }
        }
    }
}
