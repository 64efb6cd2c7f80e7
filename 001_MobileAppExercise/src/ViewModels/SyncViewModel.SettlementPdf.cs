/*
 * Builds a settlement report as a PDF from locally stored sales data, hands it to the platform to
 * save and view, then emails it. CreateSettlementPdf first reads the control record for the
 * letterhead. It then draws up to five sections in fixed order (invoices, returns, orders,
 * payments and voids), and each section appears only when its repository query returns rows. Every
 * grid, label and total line is placed relative to headerResult, the layout result of the element
 * drawn last, so each section starts below the previous one, even after a grid has spilled onto a
 * later page. Any exception is caught, reported to the user and logged, and the method returns
 * false.
 */
namespace MobileAppExercise.ViewModels
{
    using System;
    using System.Data;
    using System.IO;
    using System.Threading.Tasks;
    using MobileAppExercise.Models;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;
    using Serilog;
    using Syncfusion.Drawing;
    using Syncfusion.Data.Extensions;
    using Syncfusion.Pdf;
    using Syncfusion.Pdf.Grid;
    using Syncfusion.Pdf.Graphics;
    using Syncfusion.XForms.ListView;
    using Syncfusion.Data;
    using Xamarin.Forms;

    public partial class SyncViewModel : BaseViewModel
    {
        /// <summary>
        /// Returns true only when the PDF was built and saved and EmailSettlementReport then
        /// reports success. It returns false when the email step fails or when any step throws.
        /// Callers should not assume a file exists just because the result is false, since the save
        /// happens before the email step.
        /// </summary>
        public async Task<bool> CreateSettlementPdf()
        {
            try
            {
                // The letterhead reads controlData[0] directly, so at least one control row must
                // exist; an empty list throws at the header step and ends in the catch block with
                // a false result.
                var controlData = await App.ItemRepo.GetControlData();
                // One document collects every section; pages are added to it by the grids'
                // paginated layout when a table outgrows the current page.
                var pdfDocument = new PdfDocument();
                var folder = new DirectoryInfo(DownloadsFolder);


                // Orientation is set before the first page is added so that page gets the portrait
                // settings.
                pdfDocument.PageSettings.Orientation = PdfPageOrientation.Portrait;
                //Create a new PDF page.
                PdfPage page = pdfDocument.Pages.Add();
                //A PdfTextElement for drawing the text.
                PdfTextElement text = new PdfTextElement("Sales Post Journal");
                //Set the font for the text.
                text.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 12, PdfFontStyle.Bold);
                // The title is centred across the full client width inside a 30-point band at the
                // top of the page.
                text.StringFormat = new PdfStringFormat()
                {
                    Alignment = PdfTextAlignment.Center,

                };
                //Draw the text
                text.Draw(page, new Syncfusion.Drawing.RectangleF(0, 0, page.GetClientSize().Width, 30));

                // The timestamp uses the same 0,0 to full-width rectangle as the title but is
                // right-aligned, so both share the top band without overlapping unless the text is
                // long; the slashes follow the current culture's date separator.
                var topRightText = new PdfTextElement(DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"));
                topRightText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 12, PdfFontStyle.Bold);

                topRightText.StringFormat = new PdfStringFormat()
                {
                    Alignment = PdfTextAlignment.Right,

                };
                topRightText.Draw(page, new Syncfusion.Drawing.RectangleF(0, 0, page.GetClientSize().Width, 30));

                PdfGraphics graphics = page.Graphics;
                // Light grey (240,240,240) box from y=50 to y=125 behind the letterhead; it is
                // drawn before the header text so the text appears on top of it.
                PdfSolidBrush headerBrush = new PdfSolidBrush(new PdfColor(240, 240, 240));
                graphics.DrawRectangle(headerBrush, new RectangleF(0, 50, page.GetClientSize().Width, 75));


                //Create a header
                var leftHeaderText = new PdfTextElement(
                    controlData[0].Name +
                    "\nA Local Authorized Purveyor of Boar's Head Brand Products\n" +
                    controlData[0].Address + "\n" +
                    controlData[0].City + ", " + controlData[0].State + " " + controlData[0].Zip);
                leftHeaderText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 12, PdfFontStyle.Bold);
                // The company block starts 10 points in from the left, 10 points below the top of
                // the grey box, with each newline in the string starting a new line.
                leftHeaderText.Draw(page, new RectangleF(10, 60, 500, 200));

                //RIGHT
                PdfTextElement rightHeaderText = new PdfTextElement("Contact:\nPhone: " + controlData[0].Phone + "\nFax: " + controlData[0].Fax);
                rightHeaderText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 12);
                // The contact block is anchored 130 points from the right edge. Its layout result
                // seeds headerResult, which later sections use as the starting point for vertical
                // placement.
                PdfLayoutResult headerResult = rightHeaderText.Draw(page, new RectangleF(page.GetClientSize().Width - 130, 60, 200, 200));

                //Create the PDF table.
                PdfGrid pdfGrid = new PdfGrid();
                //Set the layout format to ensure the text is drawn after previous lines when printing multiple pages
                PdfGridLayoutFormat format = new PdfGridLayoutFormat();
                // Paginate makes a grid that runs past the page bottom continue on new pages. The
                // Draw call then returns the page and bounds where it finished, which is what
                // keeps the later sections chained correctly; this single format object is shared
                // by every grid below.
                format.Layout = PdfLayoutType.Paginate;

                //Add the page to PdfLayoutResult to get the footer line location
                PdfGraphics pdfGraphics = headerResult.Page.Graphics;

                //Obtain the instance of system data table.
                //Assign invoices
                var result = await App.ItemRepo.GetAllInvoices();
                // Running total for the invoice section, summed from each row's amount text; it
                // stays 0 and is never drawn when there are no invoices.
                double totalSalesVal = 0;
                // The whole invoice section, including its label, grid and total, is skipped on an
                // empty result, and headerResult then still points at the letterhead.
                if (result.Count > 0)
                {
                    // The table's column names become the grid's header row captions when it is
                    // bound as a data source, so renaming a column changes the printed heading.
                    DataTable invoiceTable = new DataTable("Invoices");
                    //Add columns.
                    invoiceTable.Columns.Add("RefNo");
                    invoiceTable.Columns.Add("Date");
                    invoiceTable.Columns.Add("Customer");
                    invoiceTable.Columns.Add("Name");
                    invoiceTable.Columns.Add("Amount");

                    PdfTextElement topLabelText = new PdfTextElement("Invoices");
                    topLabelText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 12);

                    // Unlike the later section labels, this one sits at a fixed y=140 on the first
                    // page rather than relative to headerResult.
                    topLabelText.Draw(page, new RectangleF(0, 140, 100, 100));

                    //Add rows.
                    foreach (SlsHdrDisplay sales in result)
                    {
                        // TrxBalance is text (the next line strips "$" from it before parsing), so
                        // the cell shows the amount exactly as stored.
                        invoiceTable.Rows.Add(new object[] { sales.RefNo, sales.ShipDate, sales.CustomerCode, sales.Name, string.Format("{0:C2}", sales.TrxBalance) });
                        // The "$" is removed and the rest is parsed with the current culture. For
                        // example "$12.50" and "$7.25" add up to 19.75. A null balance or text
                        // that still isn't numeric throws, which aborts the whole report through
                        // the catch block.
                        totalSalesVal += Convert.ToDouble(sales.TrxBalance.Replace("$", string.Empty));
                    }

                    //create grid
                    PdfGrid grid = new PdfGrid();
                    grid.DataSource = invoiceTable;
                    // Keeps every row whole on one page; a row that doesn't fit moves entirely to
                    // the next page.
                    grid.AllowRowBreakAcrossPages = false;

                    // The five widths add up to 515 points, and the Name column takes most of the
                    // space. Column 4 (Amount) is right-aligned so its figures line up under the
                    // total printed later.
                    grid.Columns[0].Width = 50;
                    grid.Columns[1].Width = 75;
                    grid.Columns[2].Width = 50;
                    grid.Columns[3].Width = 280;
                    grid.Columns[4].Width = 60;
                    grid.Columns[4].Format.Alignment = PdfTextAlignment.Right;

                    // Headers[0] is the caption row generated from the DataTable column names.
                    PdfGridRow headerRow = grid.Headers[0];
                    PdfGridCellStyle headerStyle = new PdfGridCellStyle();
                    headerStyle.Borders.All = new PdfPen(new PdfColor(255, 255, 255));
                    // All four borders are set to white first, and then only the bottom one is
                    // overridden with black. Reversing these two lines would leave the header
                    // without its underline.
                    headerStyle.Borders.Bottom = new PdfPen(new PdfColor(0, 0, 0));
                    headerStyle.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 8, PdfFontStyle.Bold);
                    headerRow.ApplyStyle(headerStyle);

                    // Zebra striping: even indices (0, 2, …) get light grey and odd ones white, so
                    // the first data row directly under the header is grey.
                    for (int i = 0; i < grid.Rows.Count; i++)
                    {
                        if (i % 2 == 0)
                            grid.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(240, 240, 240));
                        else
                            grid.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));

                        // A fresh style with transparent borders is applied to each row, so only
                        // the stripes, and no cell lines, separate the rows.
                        PdfGridCellStyle cellStyle = new PdfGridCellStyle();
                        cellStyle.Borders.All = PdfPens.Transparent;
                        grid.Rows[i].ApplyStyle(cellStyle);
                    }

                    // Two points of padding on every side of each cell; this affects row heights
                    // and therefore where pagination breaks fall.
                    grid.Style.CellPadding.All = 2;
                    // The grid starts 70 points below the letterhead's bottom edge. Its result
                    // replaces headerResult, so from here on Page and Bounds describe where this
                    // grid ended, possibly on a later page.
                    headerResult = grid.Draw(headerResult.Page, new Syncfusion.Drawing.PointF(0, headerResult.Bounds.Bottom + 70), format);

                    // A full-width rule drawn 1 point under the grid's last row, on the page where
                    // the grid finished.
                    headerResult.Page.Graphics.DrawLine(PdfPens.Black, new PointF(0, headerResult.Bounds.Bottom + 1), new Syncfusion.Drawing.PointF(page.GetClientSize().Width, headerResult.Bounds.Bottom + 1));


                    PdfTextElement totalSalesText = new PdfTextElement("Total Sales");
                    totalSalesText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);

                    // The label sits 10 points under the grid at x=360. Its 100-point width ends
                    // at x=460, where the value box begins.
                    totalSalesText.Draw(headerResult.Page, new RectangleF(360, headerResult.Bounds.Bottom + 10, 100, 15));


                    // Formats the summed double as currency with two decimals under the current
                    // culture; with the numbers above this prints 19.75 in that currency format.
                    PdfTextElement value = new PdfTextElement(string.Format("{0:C2}", totalSalesVal));
                    value.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);
                    value.StringFormat = new PdfStringFormat()
                    {
                        Alignment = PdfTextAlignment.Right,
                    };
                    // A 50-point box at x=460 ends at 510, and right alignment keeps the total
                    // near the right edge of the Amount column.
                    value.Draw(headerResult.Page, new RectangleF(460, headerResult.Bounds.Bottom + 10, 50, 20));
                    // A second rule 30 points under the grid closes the total line. Because
                    // headerResult was not updated by the text draws, the next section's offsets
                    // are still measured from the grid's bottom.
                    headerResult.Page.Graphics.DrawLine(PdfPens.Black, new PointF(0, headerResult.Bounds.Bottom + 30), new Syncfusion.Drawing.PointF(page.GetClientSize().Width, headerResult.Bounds.Bottom + 30));
                }

                //Assign returns
                result = await App.ItemRepo.GetAllReturns();
                // Same summing rule as the invoice total: "$" is removed and the text is parsed,
                // and the section is skipped when there are no returns.
                double totalReturnsVal = 0;
                if (result.Count > 0)
                {
                    DataTable returnTable = new DataTable("Returns");
                    returnTable.Columns.Add("RefNo");
                    returnTable.Columns.Add("Date");
                    returnTable.Columns.Add("Customer");
                    returnTable.Columns.Add("Name");
                    returnTable.Columns.Add("Amount");
                    PdfTextElement topReturnsLabelText = new PdfTextElement("Returns");
                    topReturnsLabelText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 12);
                    // Later labels are placed 50 points below the previous grid's bottom and their
                    // grid at 70 points, so the label sits 20 points above its table. This is
                    // measured on whichever page the previous section ended.
                    topReturnsLabelText.Draw(headerResult.Page, new RectangleF(0, headerResult.Bounds.Bottom + 50, 100, 100));

                    foreach (SlsHdrDisplay returns in result)
                    {
                        // Rows follow the same five-column layout as the invoices, so the width
                        // and alignment settings below match.
                        returnTable.Rows.Add(new object[] { returns.RefNo, returns.ShipDate, returns.CustomerCode, returns.Name, string.Format("{0:C2}", returns.TrxBalance) });
                        totalReturnsVal += Convert.ToDouble(returns.TrxBalance.Replace("$", string.Empty));
                    }

                    //create grid
                    PdfGrid grid = new PdfGrid();
                    grid.DataSource = returnTable;
                    grid.AllowRowBreakAcrossPages = false;

                    grid.Columns[0].Width = 50;
                    grid.Columns[1].Width = 75;
                    grid.Columns[2].Width = 50;
                    grid.Columns[3].Width = 280;
                    grid.Columns[4].Width = 60;
                    grid.Columns[4].Format.Alignment = PdfTextAlignment.Right;

                    PdfGridRow headerRow = grid.Headers[0];
                    PdfGridCellStyle headerStyle = new PdfGridCellStyle();
                    headerStyle.Borders.All = new PdfPen(new PdfColor(255, 255, 255));
                    headerStyle.Borders.Bottom = new PdfPen(new PdfColor(0, 0, 0));
                    headerStyle.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 8, PdfFontStyle.Bold);
                    headerRow.ApplyStyle(headerStyle);

                    for (int i = 0; i < grid.Rows.Count; i++)
                    {
                        if (i % 2 == 0)
                            grid.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(240, 240, 240));
                        else
                            grid.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));

                        PdfGridCellStyle cellStyle = new PdfGridCellStyle();
                        cellStyle.Borders.All = PdfPens.Transparent;
                        grid.Rows[i].ApplyStyle(cellStyle);
                    }

                    grid.Style.CellPadding.All = 2;
                    // Chaining from the invoice grid's result (or the letterhead's, when there
                    // were no invoices) keeps returns below whatever was drawn last.
                    headerResult = grid.Draw(headerResult.Page, new Syncfusion.Drawing.PointF(0, headerResult.Bounds.Bottom + 70), format);

                    headerResult.Page.Graphics.DrawLine(PdfPens.Black, new PointF(0, headerResult.Bounds.Bottom + 1), new Syncfusion.Drawing.PointF(page.GetClientSize().Width, headerResult.Bounds.Bottom + 1));


                    PdfTextElement totalReturnsText = new PdfTextElement("Total Returns");
                    totalReturnsText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);

                    totalReturnsText.Draw(headerResult.Page, new RectangleF(360, headerResult.Bounds.Bottom + 10, 100, 15));


                    PdfTextElement value = new PdfTextElement(string.Format("{0:C2}", totalReturnsVal));
                    value.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);
                    value.StringFormat = new PdfStringFormat()
                    {
                        Alignment = PdfTextAlignment.Right,

                    };
                    value.Draw(headerResult.Page, new RectangleF(460, headerResult.Bounds.Bottom + 10, 50, 15));
                    headerResult.Page.Graphics.DrawLine(PdfPens.Black, new PointF(0, headerResult.Bounds.Bottom + 30), new Syncfusion.Drawing.PointF(page.GetClientSize().Width, headerResult.Bounds.Bottom + 30));
                }

                //Assign orders
                result = await App.ItemRepo.GetAllOrders();
                double totalOrdersVal = 0;
                if (result.Count > 0)
                {
                    DataTable orderTable = new DataTable("Orders");
                    orderTable.Columns.Add("RefNo");
                    orderTable.Columns.Add("Date");
                    orderTable.Columns.Add("Customer");
                    orderTable.Columns.Add("Name");
                    // This column caption is what prints as the last heading for orders, in place
                    // of Amount.
                    orderTable.Columns.Add("Est. Price");
                    PdfTextElement topOrdersLabelText = new PdfTextElement("Orders");
                    topOrdersLabelText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 12);
                    topOrdersLabelText.Draw(headerResult.Page, new RectangleF(0, headerResult.Bounds.Bottom + 50, 100, 100));

                    foreach (SlsHdrDisplay orders in result)
                    {
                        orderTable.Rows.Add(new object[] { orders.RefNo, orders.ShipDate, orders.CustomerCode, orders.Name, string.Format("{0:C2}", orders.TrxBalance) });
                        totalOrdersVal += Convert.ToDouble(orders.TrxBalance.Replace("$", string.Empty));
                    }

                    //create grid
                    PdfGrid grid = new PdfGrid();
                    grid.DataSource = orderTable;
                    grid.AllowRowBreakAcrossPages = false;

                    grid.Columns[0].Width = 50;
                    grid.Columns[1].Width = 75;
                    grid.Columns[2].Width = 50;
                    grid.Columns[3].Width = 280;
                    grid.Columns[4].Width = 60;
                    grid.Columns[4].Format.Alignment = PdfTextAlignment.Right;

                    PdfGridRow headerRow = grid.Headers[0];
                    PdfGridCellStyle headerStyle = new PdfGridCellStyle();
                    headerStyle.Borders.All = new PdfPen(new PdfColor(255, 255, 255));
                    headerStyle.Borders.Bottom = new PdfPen(new PdfColor(0, 0, 0));
                    headerStyle.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 8, PdfFontStyle.Bold);
                    headerRow.ApplyStyle(headerStyle);

                    for (int i = 0; i < grid.Rows.Count; i++)
                    {
                        if (i % 2 == 0)
                            grid.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(240, 240, 240));
                        else
                            grid.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));

                        PdfGridCellStyle cellStyle = new PdfGridCellStyle();
                        cellStyle.Borders.All = PdfPens.Transparent;
                        grid.Rows[i].ApplyStyle(cellStyle);
                    }

                    grid.Style.CellPadding.All = 2;
                    headerResult = grid.Draw(headerResult.Page, new Syncfusion.Drawing.PointF(0, headerResult.Bounds.Bottom + 70), format);

                    headerResult.Page.Graphics.DrawLine(PdfPens.Black, new PointF(0, headerResult.Bounds.Bottom + 1), new Syncfusion.Drawing.PointF(page.GetClientSize().Width, headerResult.Bounds.Bottom + 1));


                    // The orders total is labelled as an estimate, matching the Est. Price column
                    // heading.
                    PdfTextElement totalOrdersText = new PdfTextElement("Est. Totals");
                    totalOrdersText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);

                    totalOrdersText.Draw(headerResult.Page, new RectangleF(360, headerResult.Bounds.Bottom + 10, 100, 15));


                    PdfTextElement value = new PdfTextElement(string.Format("{0:C2}", totalOrdersVal));
                    value.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);
                    value.StringFormat = new PdfStringFormat()
                    {
                        Alignment = PdfTextAlignment.Right,

                    };
                    value.Draw(headerResult.Page, new RectangleF(460, headerResult.Bounds.Bottom + 10, 50, 15));
                    headerResult.Page.Graphics.DrawLine(PdfPens.Black, new PointF(0, headerResult.Bounds.Bottom + 30), new Syncfusion.Drawing.PointF(page.GetClientSize().Width, headerResult.Bounds.Bottom + 30));
                }

                //Create a new DataTable object.
                DataTable paymentTable = new DataTable("Checks");
                //Add columns.
                paymentTable.Columns.Add("RefNo");
                // The payments table has seven columns, two more than the other sections, to carry
                // the check number and the document each payment applies to.
                paymentTable.Columns.Add("Date");
                paymentTable.Columns.Add("Customer");
                paymentTable.Columns.Add("Name");
                paymentTable.Columns.Add("Check");
                paymentTable.Columns.Add("Apply To");
                paymentTable.Columns.Add("Amount");

                // One combined total for the payments section; check and cash amounts are both
                // added here, so the printed figure covers both kinds.
                double totalPayments = 0;
                //Assign check payments, later payments
                var paymentResult = await App.ItemRepo.GetAllCheckPayments();
                double totalCheckVal = 0;
                if (paymentResult.Count > 0)
                {
                    foreach (Check payment in paymentResult)
                    {
                        // Check rows are added first, so in the printed grid they always come
                        // before cash rows.
                        paymentTable.Rows.Add(new object[] { payment.RefNo, payment.ShipDate, payment.CustomerCode, payment.Name, payment.CheckNum, payment.DocNo, string.Format("{0:C2}", payment.PayAmt) });
                        totalCheckVal += Convert.ToDouble(payment.PayAmt.Replace("$", string.Empty));

                        totalPayments += Convert.ToDouble(payment.PayAmt.Replace("$", string.Empty));
                    }
                }

                var cashPaymentResult = await App.ItemRepo.GetAllCashPayments();
                double totalCashVal = 0;
                if (cashPaymentResult.Count > 0)
                {
                    foreach (Check payment in cashPaymentResult)
                    {
                        // Cash rows leave the Check column empty but otherwise share the check row
                        // layout, so both kinds fit in one table.
                        paymentTable.Rows.Add(new object[] { payment.RefNo, payment.ShipDate, payment.CustomerCode, payment.Name, "", payment.DocNo, string.Format("{0:C2}", payment.PayAmt) });
                        totalCashVal += Convert.ToDouble(payment.PayAmt.Replace("$", string.Empty));

                        totalPayments += Convert.ToDouble(payment.PayAmt.Replace("$", string.Empty));
                    }
                }

                // The payments section is drawn when either list has rows. An empty list on one
                // side just contributes no rows to the shared table.
                if (paymentResult.Count > 0 || cashPaymentResult.Count > 0)
                {
                    PdfTextElement paymentsText = new PdfTextElement("Payments");
                    paymentsText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 12);
                    paymentsText.Draw(headerResult.Page, new RectangleF(0, headerResult.Bounds.Bottom + 50, 100, 100));

                    //Create the PDF table.
                    pdfGrid = new PdfGrid();
                    // The grid declared near the top is replaced here, so only the payments table
                    // is ever drawn through this variable.
                    pdfGrid.DataSource = paymentTable;
                    pdfGrid.AllowRowBreakAcrossPages = false;

                    // These widths also add up to 515 points: the Name column is narrowed to 180
                    // to make room for the Check and Apply To columns, and column 6 (Amount) is
                    // right-aligned.
                    pdfGrid.Columns[0].Width = 50;
                    pdfGrid.Columns[1].Width = 75;
                    pdfGrid.Columns[2].Width = 50;
                    pdfGrid.Columns[3].Width = 180;
                    pdfGrid.Columns[4].Width = 50;
                    pdfGrid.Columns[5].Width = 50;
                    pdfGrid.Columns[6].Width = 60;
                    pdfGrid.Columns[6].Format.Alignment = PdfTextAlignment.Right;


                    PdfGridRow headerRow = pdfGrid.Headers[0];
                    PdfGridCellStyle headerStyle = new PdfGridCellStyle();
                    headerStyle.Borders.All = new PdfPen(new PdfColor(255, 255, 255));
                    headerStyle.Borders.Bottom = new PdfPen(new PdfColor(0, 0, 0));
                    headerStyle.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 8, PdfFontStyle.Bold);
                    headerRow.ApplyStyle(headerStyle);

                    for (int i = 0; i < pdfGrid.Rows.Count; i++)
                    {
                        if (i % 2 == 0)
                            pdfGrid.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(240, 240, 240));
                        else
                            pdfGrid.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));

                        PdfGridCellStyle cellStyle = new PdfGridCellStyle();
                        cellStyle.Borders.All = PdfPens.Transparent;
                        pdfGrid.Rows[i].ApplyStyle(cellStyle);
                    }

                    pdfGrid.Style.CellPadding.All = 2;

                    // Uses the same shared paginate format and the same 70-point gap, so payments
                    // continue after whichever earlier section was drawn last.
                    headerResult = pdfGrid.Draw(headerResult.Page, new Syncfusion.Drawing.PointF(0, headerResult.Bounds.Bottom + 70), format);
                    headerResult.Page.Graphics.DrawLine(PdfPens.Black, new PointF(0, headerResult.Bounds.Bottom + 1), new Syncfusion.Drawing.PointF(page.GetClientSize().Width, headerResult.Bounds.Bottom + 1));


                    PdfTextElement totalPaymentsText = new PdfTextElement("Total Payments");
                    totalPaymentsText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);

                    totalPaymentsText.Draw(headerResult.Page, new RectangleF(360, headerResult.Bounds.Bottom + 10, 100, 15));


                    // Prints the combined check and cash sum; for example, checks of 100 and cash
                    // of 25.50 print as 125.50 in the current culture's currency format.
                    PdfTextElement value = new PdfTextElement(string.Format("{0:C2}", totalPayments));
                    value.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);
                    value.StringFormat = new PdfStringFormat()
                    {
                        Alignment = PdfTextAlignment.Right,

                    };
                    value.Draw(headerResult.Page, new RectangleF(460, headerResult.Bounds.Bottom + 10, 50, 15));
                    headerResult.Page.Graphics.DrawLine(PdfPens.Black, new PointF(0, headerResult.Bounds.Bottom + 30), new Syncfusion.Drawing.PointF(page.GetClientSize().Width, headerResult.Bounds.Bottom + 30));
                }

                //Assign voids
                result = await App.ItemRepo.GetVoidedTransactions();
                // The voids section follows the same rules as invoices: the amount text has its
                // "$" removed and is parsed, and the section is skipped when the list is empty.
                double totalVoidsVal = 0;
                if (result.Count > 0)
                {
                    DataTable voidsTable = new DataTable("Voids");
                    voidsTable.Columns.Add("RefNo");
                    voidsTable.Columns.Add("Date");
                    voidsTable.Columns.Add("Customer");
                    voidsTable.Columns.Add("Name");
                    voidsTable.Columns.Add("Amount");
                    PdfTextElement topVoidsLabelText = new PdfTextElement("Voids");
                    topVoidsLabelText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 12);
                    // The label is placed relative to the last drawn section, which may be
                    // payments, orders, returns, invoices or just the letterhead, depending on
                    // which lists were empty.
                    topVoidsLabelText.Draw(headerResult.Page, new RectangleF(0, headerResult.Bounds.Bottom + 50, 100, 100));
                    foreach (SlsHdrDisplay voids in result)
                    {
                        voidsTable.Rows.Add(new object[] { voids.RefNo, voids.ShipDate, voids.CustomerCode, voids.Name, string.Format("{0:C2}", voids.TrxBalance) });
                        totalVoidsVal += Convert.ToDouble(voids.TrxBalance.Replace("$", string.Empty));
                    }

                    //create grid
                    PdfGrid grid = new PdfGrid();
                    grid.DataSource = voidsTable;
                    grid.AllowRowBreakAcrossPages = false;

                    grid.Columns[0].Width = 50;
                    grid.Columns[1].Width = 75;
                    grid.Columns[2].Width = 50;
                    grid.Columns[3].Width = 280;
                    grid.Columns[4].Width = 60;
                    grid.Columns[4].Format.Alignment = PdfTextAlignment.Right;

                    PdfGridRow headerRow = grid.Headers[0];
                    PdfGridCellStyle headerStyle = new PdfGridCellStyle();
                    headerStyle.Borders.All = new PdfPen(new PdfColor(255, 255, 255));
                    headerStyle.Borders.Bottom = new PdfPen(new PdfColor(0, 0, 0));
                    headerStyle.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 8, PdfFontStyle.Bold);
                    headerRow.ApplyStyle(headerStyle);

                    for (int i = 0; i < grid.Rows.Count; i++)
                    {
                        if (i % 2 == 0)
                            grid.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(240, 240, 240));
                        else
                            grid.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));

                        PdfGridCellStyle cellStyle = new PdfGridCellStyle();
                        cellStyle.Borders.All = PdfPens.Transparent;
                        grid.Rows[i].ApplyStyle(cellStyle);
                    }

                    grid.Style.CellPadding.All = 2;
                    // The last grid drawn; its end position is only used for the closing total and
                    // rules below.
                    headerResult = grid.Draw(headerResult.Page, new Syncfusion.Drawing.PointF(0, headerResult.Bounds.Bottom + 70), format);

                    headerResult.Page.Graphics.DrawLine(PdfPens.Black, new PointF(0, headerResult.Bounds.Bottom + 1), new Syncfusion.Drawing.PointF(page.GetClientSize().Width, headerResult.Bounds.Bottom + 1));

                    PdfTextElement totalVoidsText = new PdfTextElement("Total Voids");
                    totalVoidsText.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);

                    totalVoidsText.Draw(headerResult.Page, new RectangleF(360, headerResult.Bounds.Bottom + 10, 100, 15));


                    PdfTextElement value = new PdfTextElement(string.Format("{0:C2}", totalVoidsVal));
                    value.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);
                    value.StringFormat = new PdfStringFormat()
                    {
                        Alignment = PdfTextAlignment.Right,

                    };
                    value.Draw(headerResult.Page, new RectangleF(460, headerResult.Bounds.Bottom + 10, 50, 15));
                    headerResult.Page.Graphics.DrawLine(PdfPens.Black, new PointF(0, headerResult.Bounds.Bottom + 30), new Syncfusion.Drawing.PointF(page.GetClientSize().Width, headerResult.Bounds.Bottom + 30));
                }

                //Save the document into stream
                var memoryStream = new MemoryStream();
                // Saving must come before Close, because Close(true) releases the document's
                // resources.
                pdfDocument.Save(memoryStream);

                //Close the document.
                pdfDocument.Close(true);

                // Timestamped base name without an extension, in a 12-hour clock with an AM/PM
                // suffix. The same name is passed to the email step below, and the MIME type
                // passed to SaveAndView identifies the content as PDF.
                string filename = string.Format("SalesPost_{0:MM-dd-yyyy_hh-mm-ss-tt}", DateTime.Now);

                //SalesPost name file
                await DependencyService.Get<ISave>().SaveAndView(filename, "application/pdf", memoryStream);
                Log.Information("Settlement pdf created");

                // The email step runs only after the save call has completed, and its outcome
                // becomes this method's result.
                if (await EmailSettlementReport(filename))
                {
                    return true;
                }

                return false;

            }
            catch (Exception ex)
            {
                //If loading is open, close
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();

                // Plays an error sound with the alert so the user notices the failure even when
                // not looking at the screen.
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav",
                    "Error", "There was an error creating Settlement Report pdf.", ErrorOptions.TEXT);
                // The exception is logged as a structured property (the @ prefix), so the details
                // are kept in the log and not just its text.
                Log.Error("There was an {@Error} creating settlement pdf", ex);
                return false;
            }
        }
    }
}
