/*
 * Generates an invoice PDF for one sales header and then emails it. It loads the header, lines,
 * customer, control, terms, department, chain and invoice style records. It skips generation when
 * a file named "Invoice_<RefNo>_…" already exists in the storage Download folder. Otherwise it
 * draws, top to bottom: a title band, company and ship/bill blocks, a transaction info grid, a
 * line-item grid with running totals, totals with discount and surcharge, an optional open
 * receivables grid, comments and a signature line. Later blocks are placed relative to the bottom
 * of the last grid drawn, so the drawing order matters.
 */
using MobileAppExercise.Models;
using MobileAppExercise.Views;
using System;
using System.Data;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms.Xaml;
using static System.Net.Mime.MediaTypeNames;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Drawing;
using Application = Xamarin.Forms.Application;
using static System.Net.WebRequestMethods;
using Syncfusion.SfDataGrid;
using Syncfusion.Pdf.Grid;
using System.IO;
using static System.String;
using File = System.IO.File;

namespace MobileAppExercise.Views
{
    public partial class TransactionsPage
    {
        /// <summary>
        /// Every lookup except terms and dept is read at [0], so the header, customer, control row,
        /// chain and invoice style must each return at least one row. Terms and dept fall back to
        /// empty text when missing.
        /// </summary>
        public async Task CreateInvoicePdf(int slshdrId)
        {
            PdfDocument pdfdoc = new PdfDocument();

            var slshdr = await App.ItemRepo.GetSlsHdrById(slshdrId);
            var slslins = await App.ItemRepo.GetSlsLinAsync(slshdrId);
            var customer = await App.ItemRepo.GetItemCustomerByIdAsync(slshdr[0].CustomerId);
            var control = await App.ItemRepo.GetControlData();
            // These lookups and the chain's invoice style all key off the first customer row, so
            // they can only run after the customer is loaded.
            var term = await App.ItemRepo.GetTermsById(customer[0].TermsId);
            var dept = await App.ItemRepo.GetDeptById(customer[0].DeptId);
            var chain = await App.ItemRepo.GetChainByChainId(customer[0].ChainId);
            var invoicestyle = await App.ItemRepo.GetInvoiceStylesById(chain[0].InvoiceStyle);

            // Download under the app's local "storage" folder is scanned for an invoice already
            // generated for this RefNo.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "storage");
            bool generateNewPdf = true;

            DirectoryInfo appFolder = new DirectoryInfo(Path.Combine(path, "Download"));

            // If the folder does not exist, generateNewPdf stays true and the PDF is built.
            if (appFolder.Exists)
            {
                FileInfo[] folderFiles = appFolder.GetFiles();
                foreach (FileInfo fileInfo in folderFiles)
                {
                    // The trailing underscore keeps similar RefNo values apart: for RefNo 1045,
                    // "Invoice_1045_..." matches but "Invoice_10450_..." does not.
                    if (fileInfo.Name.StartsWith("Invoice_" + slshdr[0].RefNo + "_"))
                    {
                        generateNewPdf = false;
                    }
                }
            }

            if (generateNewPdf)
            {
                //Create a new PDF document.
                PdfDocument doc = new PdfDocument();
                doc.PageSettings.Orientation = PdfPageOrientation.Portrait;

                PdfPage page1 = doc.Pages.Add();

                String slashtext = "";
                // A PrtFlag of "Y" adds a second title line reading DUPLICATE.
                if (slshdr[0].PrtFlag == "Y")
                {
                    slashtext = "\nDUPLICATE";
                }

                PdfTextElement header = new PdfTextElement("INVOICE" + slashtext, new PdfStandardFont(PdfFontFamily.TimesRoman, 12, PdfFontStyle.Bold));
                PdfStringFormat format = new PdfStringFormat();
                format.Alignment = PdfTextAlignment.Center;
                header.StringFormat = format;
                // The centred title and the right-aligned timestamp below share the same strip
                // from y 0 to 30, and only their alignment keeps them apart.
                header.Draw(page1, new RectangleF(0, 0, page1.GetClientSize().Width, 30));


                PdfTextElement header1 = new PdfTextElement(DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"), new PdfStandardFont(PdfFontFamily.TimesRoman, 12, PdfFontStyle.Bold));
                PdfStringFormat format1 = new PdfStringFormat();
                format1.Alignment = PdfTextAlignment.Right;
                header1.StringFormat = format1;
                header1.Draw(page1, new RectangleF(0, 0, page1.GetClientSize().Width, 30));


                PdfGraphics g = page1.Graphics;
                PdfSolidBrush brush = new PdfSolidBrush(new PdfColor(240, 240, 240));
                // The grey band from y 50 to 110 is painted before the company text, so the text
                // lands on top of it.
                g.DrawRectangle(brush, new RectangleF(0, 50, page1.GetClientSize().Width, 60));


                // Company name, address and contact details come from the first control row. The
                // contact block is anchored 130 units in from the right edge.
                PdfTextElement header2 = new PdfTextElement(control[0].Name, new PdfStandardFont(PdfFontFamily.TimesRoman, 12, PdfFontStyle.Bold));
                header2.Draw(page1, new RectangleF(10, 55, 500, 200));

                PdfTextElement header3 = new PdfTextElement(control[0].Address + "\n" + control[0].City + ", " + control[0].State + " " + control[0].Zip, new PdfStandardFont(PdfFontFamily.TimesRoman, 10));
                header3.Draw(page1, new RectangleF(10, 80, 500, 200));

                PdfTextElement header4 = new PdfTextElement("Contact:\nPhone: " + control[0].Phone + "\nFax: " + control[0].Fax, new PdfStandardFont(PdfFontFamily.TimesRoman, 10));
                header4.Draw(page1, new RectangleF(page1.GetClientSize().Width - 130, 70, 200, 200));

                // The runs of spaces in this heading and in the ship-to text line the ROUTE column
                // up over the truck code by spacing alone.
                PdfTextElement ShipHead = new PdfTextElement("SHIP TO                                                 ROUTE", new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                ShipHead.Draw(page1, new RectangleF(0, 120, 500, 200));

                PdfGraphics graphicsShipHeadLine = page1.Graphics;
                graphicsShipHeadLine.DrawLine(PdfPens.Black, new PointF(0, 135), new PointF(200, 135));

                PdfTextElement ShipHeadInfo = new PdfTextElement(customer[0].Name + "                         " + control[0].TruckCode + "\n\n" + customer[0].Address + "\n" + customer[0].City + "     " + customer[0].State + " " + customer[0].Zip + "\n" + customer[0].Phone1, 
                    new PdfStandardFont(PdfFontFamily.TimesRoman, 10));
                ShipHeadInfo.Draw(page1, new RectangleF(0, 140, 500, 200));


                PdfTextElement BillHead = new PdfTextElement("BILL TO", new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                // Bill-to starts 230 units from the right edge and repeats the same customer
                // fields as ship-to.
                BillHead.Draw(page1, new RectangleF(page1.GetClientSize().Width-230, 120, 500, 200));

                PdfGraphics graphicsBillHeadLine = page1.Graphics;
                graphicsBillHeadLine.DrawLine(PdfPens.Black, new PointF(page1.GetClientSize().Width - 230, 135), new PointF(page1.GetClientSize().Width - 30, 135));

                PdfTextElement BillHeadInfo = new PdfTextElement(customer[0].Name + "\n\n" + customer[0].Address + "\n" + customer[0].City + "     " + customer[0].State + " " + customer[0].Zip + "\n" + customer[0].Phone1,
                    new PdfStandardFont(PdfFontFamily.TimesRoman, 10));
                BillHeadInfo.Draw(page1, new RectangleF(page1.GetClientSize().Width - 230, 140, 500, 200));


                // A one-row table that feeds the first grid; its column names become the grid's
                // header cells.
                DataTable transInfo = new DataTable("TransactionInfo");
                transInfo.Columns.Add("Invoice No.");
                transInfo.Columns.Add("SHIP DATE");
                transInfo.Columns.Add("TERMS");
                transInfo.Columns.Add("DEPARTMENT");
                transInfo.Columns.Add("PO");
                transInfo.Columns.Add("VENDOR");

                String termText = "";
                if (term.Count > 0)
                {
                    termText = term[0].Name;
                }

                String deptText = "";
                if (dept.Count > 0)
                {
                    deptText = dept[0].Name;
                }

                // The ship date goes through Convert.ToDateTime and is printed as MM/dd/yyyy. PO
                // comes from the header and Vendor from the customer.
                transInfo.Rows.Add(slshdr[0].RefNo, Convert.ToDateTime(slshdr[0].ShipDate).ToString("MM/dd/yyyy"),
                    termText, deptText, slshdr[0].PO, customer[0].Vendor);


                //Create Grid
                PdfGrid pdfGrid = new PdfGrid();
                pdfGrid.DataSource = transInfo;
                //Change column width
                pdfGrid.Columns[0].Width = 75;
                pdfGrid.Columns[1].Width = 75;
                pdfGrid.Columns[2].Width = 100;
                pdfGrid.Columns[3].Width = 120;
                pdfGrid.Columns[4].Width = 75;
                pdfGrid.Columns[4].Width = 75;

                PdfGridRow headerRow = pdfGrid.Headers[0];
                PdfGridCellStyle headerStyle = new PdfGridCellStyle();
                // All borders are set white first and the bottom one black second, giving a single
                // rule under the headings. Reversing the two steps would let All overwrite the
                // black bottom.
                headerStyle.Borders.All = new PdfPen(new PdfColor(255, 255, 255));
                headerStyle.Borders.Bottom = new PdfPen(new PdfColor(00, 00, 00));
                headerStyle.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);
                headerRow.ApplyStyle(headerStyle);

                PdfGridCellStyle cellStyle = new PdfGridCellStyle();
                // Hides the vertical borders of the single data row.
                cellStyle.Borders.Left = PdfPens.Transparent;
                cellStyle.Borders.Right = PdfPens.Transparent;
                pdfGrid.Rows[0].ApplyStyle(cellStyle);

                pdfGrid.Style.CellPadding.All = 2;

                //Draw pdf grid
                PdfLayoutResult result = pdfGrid.Draw(page1, new PointF(0, 220));

                // Line-item table; the column with the blank name holds the cents-off amount.
                DataTable transInfo2 = new DataTable("Invoices");
                transInfo2.Columns.Add("Item");
                transInfo2.Columns.Add("Description");
                transInfo2.Columns.Add("Order");
                transInfo2.Columns.Add("Ship");
                transInfo2.Columns.Add("Weight");
                transInfo2.Columns.Add("Price");
                transInfo2.Columns.Add("Unit");
                transInfo2.Columns.Add(" ");
                transInfo2.Columns.Add("Net Price");
                transInfo2.Columns.Add("Ext. Price");

                // Footer totals are built alongside the rows. Order and ship counts are whole
                // numbers; weight and price are doubles.
                int orderTotal = 0;
                int shipTotal = 0;
                double weightTotal = 0;
                double extPriceTotal = 0;

                foreach (var sl in slslins)
                {
                    bool flag_casePriceUnit=false;
                    String scsPk;
                    // Case pricing applies only to an each-type line that was picked by the case
                    // and not by the each, and only when the invoice style enables it. For
                    // example, UnitType "E", PickQty 0, CasePickQty 3 and casePricing true gives a
                    // CS line.
                    if (sl.UnitType == "E" && sl.PickQty == 0 && sl.CasePickQty >0 && invoicestyle[0].casePricing)
                    {
                        flag_casePriceUnit = true;
                    }

                    if (flag_casePriceUnit) {
                        scsPk = "CS";
                    }
                    else if(sl.UnitType.Contains("E")){
                        scsPk = "EA";
                    }
                    else{
                        scsPk = "LB";
                    }

                    String centsOffValue;
                    // A cents-off value of zero prints as a blank cell instead of 0.
                    if (sl.CentsOff == 0)
                    {
                        centsOffValue = "";
                    }
                    else {
                        centsOffValue = sl.CentsOff.ToString();
                    }
                    // Case-priced rows show case quantities and a per-case price of CaseCnt ×
                    // GrossPrice. With CaseCnt 12, GrossPrice 2.50 and CentsOff 0.50, the price is
                    // $30.00 and the net is $29.50.
                    if (flag_casePriceUnit)
                    {
                        transInfo2.Rows.Add(sl.ItemCode, sl.ItemDisplay, 
                            sl.CaseOrdQty, 
                            sl.CasePickQty, sl.GrossWgt - sl.Tare, 
                            string.Format("{0:C2}", sl.CaseCnt*sl.GrossPrice), 
                            scsPk, 
                            string.Format("{0:C2}", centsOffValue), 
                            string.Format("{0:C2}", (sl.CaseCnt * sl.GrossPrice) - sl.CentsOff), 
                            string.Format("{0:C2}", sl.ExtPrice));
                    }
                    else
                    {
                        // Other rows show the order in eaches as CaseOrdQty × CaseCnt + OrdQty (2
                        // cases of 12 plus 3 gives 27). They also show the each pick quantity, the
                        // net weight GrossWgt − Tare and a net price of GrossPrice − CentsOff.
                        transInfo2.Rows.Add(sl.ItemCode, sl.ItemDisplay, 
                            (sl.CaseOrdQty*sl.CaseCnt)+sl.OrdQty, 
                            sl.PickQty, sl.GrossWgt - sl.Tare, 
                            string.Format("{0:C2}", sl.GrossPrice), 
                            scsPk, 
                            string.Format("{0:C2}", centsOffValue), 
                            string.Format("{0:C2}", sl.GrossPrice - sl.CentsOff),
                            string.Format("{0:C2}", sl.ExtPrice));
                    }

                    // The order and ship totals follow the same choice as the row, so a
                    // case-priced line adds cases while other lines add eaches.
                    if (flag_casePriceUnit)
                    {
                        orderTotal += sl.CaseOrdQty;
                    }
                    else {
                        orderTotal += (sl.CaseOrdQty * sl.CaseCnt) + sl.OrdQty;
                    }

                    shipTotal += flag_casePriceUnit ? sl.CasePickQty : sl.PickQty;
                    weightTotal += sl.GrossWgt - sl.Tare;
                    // ExtPrice is summed as stored rather than recomputed from the displayed price
                    // and quantity.
                    extPriceTotal += sl.ExtPrice;
                }


                //Create Grid
                PdfGrid pdfGrid2 = new PdfGrid();
                pdfGrid2.DataSource = transInfo2;
                // When the grid paginates, each line row stays whole on one page.
                pdfGrid2.AllowRowBreakAcrossPages = false;
                //Change column width
                pdfGrid2.Columns[0].Width = 40;
                pdfGrid2.Columns[1].Width = 160;
                pdfGrid2.Columns[2].Width = 40;
                pdfGrid2.Columns[3].Width = 30;
                pdfGrid2.Columns[4].Width = 45;
                pdfGrid2.Columns[5].Width = 45;
                pdfGrid2.Columns[6].Width = 25;
                pdfGrid2.Columns[7].Width = 35;
                pdfGrid2.Columns[8].Width = 35;
                pdfGrid2.Columns[9].Width = 60;
                // Order and ship quantities align right, while weight and price are centred.
                pdfGrid2.Columns[2].Format.Alignment = PdfTextAlignment.Right;
                pdfGrid2.Columns[3].Format.Alignment = PdfTextAlignment.Right;
                pdfGrid2.Columns[4].Format.Alignment = PdfTextAlignment.Center;
                pdfGrid2.Columns[5].Format.Alignment = PdfTextAlignment.Center;

                PdfGridRow headerRow2 = pdfGrid2.Headers[0];
                PdfGridCellStyle headerStyle2 = new PdfGridCellStyle();
                headerStyle2.Borders.All = new PdfPen(new PdfColor(255, 255, 255));
                headerStyle2.Borders.Bottom = new PdfPen(new PdfColor(00, 00, 00));
                headerStyle2.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);
                headerRow2.ApplyStyle(headerStyle2);

                //Beautify Grid
                for(int i =0; i<pdfGrid2.Rows.Count; i++)
                {
                    
                    // Even rows, starting with the first, get a light grey fill and odd rows get
                    // white, which stripes the list.
                    if (i % 2 == 0)
                    {
                        pdfGrid2.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(240, 240, 240));
                    }
                    else {
                        pdfGrid2.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));
                    }

                    PdfGridCellStyle CellStyle = new PdfGridCellStyle();
                    // Cell borders are made transparent so the stripes alone separate the rows.
                    CellStyle.Borders.All = PdfPens.Transparent;

                    pdfGrid2.Rows[i].ApplyStyle(CellStyle);
                }

                

                //Draw pdf grid
                pdfGrid2.Style.CellPadding.All = 2;
                PdfGridLayoutFormat layoutFormat = new PdfGridLayoutFormat();
                // Paginate lets a long grid continue onto new pages. The result then reports the
                // page and bounds where the grid ended, and every later block is drawn on
                // result.Page relative to result.Bounds.Bottom.
                layoutFormat.Layout = PdfLayoutType.Paginate;
                // The line grid starts 20 units below the transaction info grid.
                result = pdfGrid2.Draw(page1, new PointF(0, result.Bounds.Bottom + 20),layoutFormat);

                // The rules and totals use the graphics of the page where the line grid ended, not
                // necessarily the first page.
                PdfGraphics graphics2 = result.Page.Graphics;
                graphics2.DrawLine(PdfPens.Black, new PointF(0, result.Bounds.Bottom + 1), new PointF(page1.GetClientSize().Width, result.Bounds.Bottom+1));

                PdfTextElement totalsText = new PdfTextElement("Sales Totals", new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                // The cumulative column widths put Order at 200–240, Ship at 240–270, Weight at
                // 270–315 and Ext. Price at 455–515. The totals' x positions of 233, 260, 280 and
                // 460 therefore fall under those columns.
                totalsText.Draw(result.Page, new RectangleF(130, result.Bounds.Bottom + 10, 100, 15));

                PdfTextElement orderInfo = new PdfTextElement(orderTotal.ToString(),
                    new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                orderInfo.Draw(result.Page, new RectangleF(233, result.Bounds.Bottom + 10, 50, 15));

                PdfTextElement shipInfo = new PdfTextElement(shipTotal.ToString(),
                    new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                shipInfo.Draw(result.Page, new RectangleF(260, result.Bounds.Bottom + 10, 50, 15));

                // The weight total uses default double formatting, unlike the currency totals.
                PdfTextElement weightInfo = new PdfTextElement(weightTotal.ToString(),
                    new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                weightInfo.Draw(result.Page, new RectangleF(280, result.Bounds.Bottom + 10, 50, 15));

                PdfTextElement extPriceTotalInfo = new PdfTextElement(string.Format("{0:C2}", extPriceTotal),
                    new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                extPriceTotalInfo.Draw(result.Page, new RectangleF(460, result.Bounds.Bottom + 10, 50, 15));

                // Closes the totals row with a rule 30 units below the grid.
                graphics2.DrawLine(PdfPens.Black, new PointF(0, result.Bounds.Bottom + 30), new PointF(page1.GetClientSize().Width, result.Bounds.Bottom + 30));


                PdfTextElement netSales = new PdfTextElement("Net Sales",
                    new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                netSales.Draw(result.Page, new RectangleF(330, result.Bounds.Bottom + 40, 100, 15));

                // Net Sales equals the summed ExtPrice; the adjustments follow below it.
                PdfTextElement netSalesInfo = new PdfTextElement(string.Format("{0:C2}", extPriceTotal),
                    new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                netSalesInfo.Draw(result.Page, new RectangleF(460, result.Bounds.Bottom + 40, 100, 15));


                // totalAmtYOffset moves the Total Amount Due line down 10 for each adjustment
                // shown. With both a discount and a surcharge, the discount sits at 50, the
                // surcharge at 60 and the total at 70. With only a surcharge, the surcharge sits
                // at 50 and the total at 60.
                int totalAmtYOffset = 50;
                double discount = 0;
                if (customer[0].Discount > 0)
                {
                    totalAmtYOffset = totalAmtYOffset + 10;
                    // The customer Discount is applied as a percentage of the net sales total and
                    // shown as a negative amount.
                    discount = extPriceTotal * (customer[0].Discount/100);

                    PdfTextElement discountInfo = new PdfTextElement("Discount",
                        new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                    discountInfo.Draw(result.Page, new RectangleF(330, result.Bounds.Bottom + 50, 100, 15));

                    PdfTextElement discountAmountInfo = new PdfTextElement(string.Format("-{0:C2}", discount),
                        new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                    discountAmountInfo.Draw(result.Page, new RectangleF(460, result.Bounds.Bottom + 50, 100, 15));
                }

                // A percentage surcharge takes precedence over a fixed amount. When both are zero,
                // the surcharge line still appears with $0.00 and still pushes the total down.
                var surcharge = await App.ItemRepo.GetSurchargeById(customer[0].surchargeId);
                double surchargeAmount = 0;
                if (surcharge.Count > 0)
                {
                    totalAmtYOffset = totalAmtYOffset + 10;

                    if (surcharge[0].surchargePct > 0)
                    {
                        surchargeAmount = extPriceTotal * (surcharge[0].surchargePct/100);
                    }else if(surcharge[0].surchargeAmt > 0)
                    {
                        surchargeAmount = surcharge[0].surchargeAmt;
                    }
                    
                    PdfTextElement surchargeInfo = new PdfTextElement(surcharge[0].surchargeName,
                        new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                    surchargeInfo.Draw(result.Page, new RectangleF(330, result.Bounds.Bottom + totalAmtYOffset - 10, 100, 15));

                    PdfTextElement surchargeAmountInfo = new PdfTextElement(string.Format("{0:C2}", surchargeAmount),
                        new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                    surchargeAmountInfo.Draw(result.Page, new RectangleF(460, result.Bounds.Bottom + totalAmtYOffset - 10, 100, 15));
                }


                PdfTextElement TotalAmountDue = new PdfTextElement("Total Amount Due",
                    new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                TotalAmountDue.Draw(result.Page, new RectangleF(330, result.Bounds.Bottom + totalAmtYOffset, 100, 15));

                // Total due is net sales minus discount plus surcharge, for example 200.00 − 10.00
                // + 15.00 = $205.00.
                PdfTextElement TotalAmountInfo = new PdfTextElement(string.Format("{0:C2}", extPriceTotal - discount + surchargeAmount),
                    new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                TotalAmountInfo.Draw(result.Page, new RectangleF(460, result.Bounds.Bottom + totalAmtYOffset, 100, 15));




                // The receivables section is drawn only when the customer has open entries.
                var open_ar = await App.ItemRepo.GetOpenARByCustomer(customer[0].CustomerId);

                if (open_ar.Count > 0)
                {

                    PdfTextElement openARText = new PdfTextElement("Open Accounts Receivable", new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                    PdfStringFormat format2 = new PdfStringFormat();
                    format2.Alignment = PdfTextAlignment.Center;
                    openARText.StringFormat = format2;

                    // The heading sits 90 units below the line grid, clear of the totals block,
                    // which reaches at most 85 (a total at 70 with a height of 15).
                    openARText.Draw(result.Page, new RectangleF(0, result.Bounds.Bottom + 90, page1.GetClientSize().Width, 30));


                    DataTable openArInfo = new DataTable("OpenAR");
                    openArInfo.Columns.Add("Transaction/Check No.");
                    openArInfo.Columns.Add("Type");
                    openArInfo.Columns.Add("Date");
                    openArInfo.Columns.Add("Amount");

                    double totalAmount = 0;
                    foreach (var open in open_ar)
                    {
                        String trxType = "";
                        // Codes I, R, O and P map to readable types; any other code leaves the
                        // Type cell empty.
                        switch (open.trxType)
                        {
                            case "I":
                                trxType = "Invoice";
                                break;
                            case "R":
                                trxType = "Return";
                                break;
                            case "O":
                                trxType = "Order";
                                break;
                            case "P":
                                trxType = "Payment";
                                break;
                        }

                        openArInfo.Rows.Add(open.refNo, trxType, open.trxDate.ToString("MM/dd/yyyy"), string.Format("{0:C2}", open.openAmount));
                        // Every open amount is added as stored, so payments count with whatever
                        // sign the data gives them.
                        totalAmount += open.openAmount;
                    }

                    //Create Grid
                    PdfGrid pdfGrid3 = new PdfGrid();
                    pdfGrid3.DataSource = openArInfo;
                    pdfGrid3.AllowRowBreakAcrossPages = false;
                    pdfGrid3.Columns[3].Format.Alignment = PdfTextAlignment.Right;

                    PdfGridRow headerRow3 = pdfGrid3.Headers[0];
                    PdfGridCellStyle headerStyle3 = new PdfGridCellStyle();
                    headerStyle3.Borders.All = new PdfPen(new PdfColor(255, 255, 255));
                    headerStyle3.Borders.Bottom = new PdfPen(new PdfColor(00, 00, 00));
                    headerStyle3.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);
                    headerRow3.ApplyStyle(headerStyle3);

                    //Beautify Grid
                    for (int i = 0; i < pdfGrid3.Rows.Count; i++)
                    {

                        if (i % 2 == 0)
                        {
                            pdfGrid3.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(240, 240, 240));
                        }
                        else
                        {
                            pdfGrid3.Rows[i].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));
                        }

                        PdfGridCellStyle CellStyle = new PdfGridCellStyle();
                        CellStyle.Borders.All = PdfPens.Transparent;

                        pdfGrid3.Rows[i].ApplyStyle(CellStyle);
                    }

                    //Draw pdf grid
                    pdfGrid3.Style.CellPadding.All = 2;
                    // This grid starts 110 units below the line grid, on the page where that grid
                    // ended, and paginates with the same layout format. Afterwards result points
                    // at this grid.
                    result = pdfGrid3.Draw(result.Page, new PointF(0, result.Bounds.Bottom + 110), layoutFormat);

                    result.Page.Graphics.DrawLine(PdfPens.Black, new PointF(0, result.Bounds.Bottom + 1), new PointF(page1.GetClientSize().Width, result.Bounds.Bottom + 1));

                    PdfTextElement totalPreviousBalanceInfo = new PdfTextElement("Total QB AR / Previous Balance",
                        new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                    totalPreviousBalanceInfo.Draw(result.Page, new RectangleF(260, result.Bounds.Bottom + 10, 300, 15));

                    PdfTextElement totalPreviousBalanceAmountInfo = new PdfTextElement(string.Format("{0:C2}", totalAmount),
                        new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold));
                    // Reuses the right-aligned format from the timestamp.
                    totalPreviousBalanceAmountInfo.StringFormat = format1;
                    totalPreviousBalanceAmountInfo.Draw(result.Page, new RectangleF(460, result.Bounds.Bottom + 10, 50, 15));

                    graphics2.DrawLine(PdfPens.Black, new PointF(0, result.Bounds.Bottom + 30), new PointF(page1.GetClientSize().Width, result.Bounds.Bottom + 30));
                }


                PdfTextElement CommentsText = new PdfTextElement("Comments:",
                        new PdfStandardFont(PdfFontFamily.TimesRoman, 12, PdfFontStyle.Bold));


                // Comments and signature are placed from result. That is the open receivables grid
                // when that section was drawn, and the line grid otherwise.
                CommentsText.Draw(result.Page, new RectangleF(0, result.Bounds.Bottom + 80, page1.GetClientSize().Width, 30));


                PdfTextElement CommentsInfo = new PdfTextElement(customer[0].Comments,
                        new PdfStandardFont(PdfFontFamily.TimesRoman, 12, PdfFontStyle.Regular));
                CommentsInfo.Draw(result.Page, new RectangleF(0, result.Bounds.Bottom + 95, page1.GetClientSize().Width, 30));


                PdfTextElement Signature = new PdfTextElement("Signature: _____________________________________\n                                      Thank You",
                        new PdfStandardFont(PdfFontFamily.TimesRoman, 12, PdfFontStyle.Bold));
                

                // The signature sits 180 units below that grid, well clear of the comments box,
                // which ends at 125.
                Signature.Draw(result.Page, new RectangleF(0, result.Bounds.Bottom + 180, page1.GetClientSize().Width, 50));

                MemoryStream stream = new MemoryStream();
                // The document is written to a memory stream and closed before the stream goes to
                // the platform ISave service.
                doc.Save(stream);
                doc.Close(true);

                // The file name starts with the same "Invoice_<RefNo>_" prefix that the folder
                // scan looks for, followed by the current time.
                await DependencyService.Get<ISave>().SaveAndView("Invoice_"+slshdr[0].RefNo+"_" + DateTime.Now.ToString(), "application/pdf", stream);
            }

            // Runs whether or not a new PDF was produced.
            await EmailInvoice(slshdr[0].RefNo, customer[0]);
        }
    }
}
