/*
 * Prints a draft invoice or return for one sales header to the Bluetooth printer saved in Control,
 * and reports whether the whole job went through. It loads the header, customer, chain, invoice
 * style and the style's columns sorted by sequence, then recalculates and rounds totals. CPCL
 * line-print text is streamed over one connection in chunks, with one-second pauses between them.
 * A title row fixes each column's x in dots (14 per character). The first detail line records
 * where each total belongs, and the totals rows reuse those positions. Sales lines come first,
 * then return lines (LineType 1), then net sales, discount, surcharge, amount due, comments and
 * the draft notice.
 */
using CsvHelper;
using MobileAppExercise.Models;
using Rg.Plugins.Popup.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ChainItems = MobileAppExercise.Models.ChainItems;
#pragma warning disable CS1998

namespace MobileAppExercise
{
    public static partial class Print
    {
        /// <summary>
        /// While printing, the page's nav bar is hidden and its content disabled, and both are
        /// restored before returning. success turns true only after the closing text, signature
        /// lines and paper feed are written and the backup finishes. Each handled failure shows an
        /// error alert and returns false.
        /// </summary>
        public static async Task<bool> PrintDraft(ContentPage page, int slshdrId, string transactionType)
        {
            Shell.SetNavBarIsVisible(page, false);
            page.Content.IsEnabled = false;
            bool success = false;

            //Get the printer from the database
            List<Control> pr = await App.ItemRepo.GetControlData();
            ColumnField cf = new ColumnField();
            // Fixed catalogue of printable fields; each style column is matched to an entry by Map
            // to get its title, width in characters and truncation length.
            List<ColumnField> cfl = cf.FieldList();
            // totalPrice sums the sales lines' ExtPrice rounded to cents; discAmt and scAmt stay 0
            // unless a discount or surcharge applies.
            double totalPrice = 0;
            double discAmt = 0;
            double? scAmt = 0;
            // With no Control row, the else branch asks the user to set a truck code and nothing
            // is sent.
            if (pr.Count > 0)
            {
                // A null or empty MAC address means no printer is set, so an alert is shown and
                // false is returned.
                if (pr[0].MacAddress == null || pr[0].MacAddress == "")
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "You are not connected to a printer.\n\nConnect to a printer by navigating to Settings --> Connect Printer, and try again.", ErrorOptions.TEXT);
                }
                else
                {
                    Zebra.Sdk.Comm.Connection connection = null;
                    try
                    {
                        // The connection is obtained by MAC address and closed at once; it is
                        // opened again just before the first write.
                        connection = DependencyService.Get<IConnectionManager>().GetBluetoothConnection(pr[0].MacAddress);
                        connection.Close();

                        // Each lookup is read at index 0 without a count check, so a missing
                        // header, customer, chain or style throws and ends in the outer catch with
                        // the generic print error.
                        List<SlsHdrDisplay> sh = await App.ItemRepo.GetSlsHdrByIdAsync(slshdrId);
                        List<Customers> cv = await App.ItemRepo.GetItemCustomerByIdAsync(sh[0].CustomerId);
                        List<Chains> ch = await App.ItemRepo.GetChainByChainId(cv[0].ChainId);
                        List<InvoiceStyles> inv = await App.ItemRepo.GetInvoiceStylesById(ch[0].InvoiceStyle);
                        List<Columns> colList = await App.ItemRepo.GetColumns(ch[0].InvoiceStyle);
                        List<Columns> columns = colList.OrderBy(o => o.fieldSequence).ToList(); //Order by the saved seqeunce
                        List<SlsLin> sls;
                        // The suppress-zeros query is used only for chains with SuppressZeros on
                        // when the type is "I"; other types use GetSlsLinAsync.
                        if (ch[0].SuppressZeros == true && transactionType == "I")
                        {
                            sls = await App.ItemRepo.GetSlsLinSuppressZerosAsync(slshdrId); //Get the lines
                        }
                        else
                        {
                            sls = await App.ItemRepo.GetSlsLinAsync(slshdrId); //Get the lines
                        }
                        
                        // ^XZ, the ZPL end-of-format command, is appended to the stored logo so
                        // the logo label is closed before the printer is switched back.
                        string logoZPL = pr[0].logoZPL + "^XZ";
                        string txt = "";
                        connection.Open();
                        if (pr[0].PrintLogo) //If Print Logo is checked
                        {
                            // Puts the printer into ZPL with continuous media and a 350-dot label
                            // length for the logo, then sends the logo.
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"zpl\"\r\n"));
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"zpl\"\r\n"));
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"epl.media_type\" \"continuous\"\r\n"));
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"ezpl.media_type\" \"continuous\"\r\n"));
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"zpl.label_length\" \"350\"\r\n"));

                            connection.Write(Encoding.UTF8.GetBytes(logoZPL));
                        }
                        // Switches back to line-print mode with CPCL, so everything after this is
                        // plain text with ! U1 commands.
                        connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                        connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));

                        await App.ItemRepo.SlsHdrRecalc(slshdrId); //Recalc totals... to be sure before printing because you can create an invoice, then change the style and print
                        // The recalculated header is read again and its TrxBalance is rounded to
                        // cents away from zero and saved, e.g. 12.3456 becomes 12.35.
                        var afs = await App.ItemRepo.GetSlsHdrById(slshdrId);
                        await App.ItemRepo.UpdateTrxBalance(slshdrId, Math.Round(afs[0].TrxBalance,2,MidpointRounding.AwayFromZero));

                        // The leading 160 in the title is the x for the ! U1 X written just before
                        // it. Type "R" gets the return title and every other type the invoice
                        // title. When the header's PrtFlag is "Y", the title row also carries
                        // DUPLICATE, with the date on the left and the time at x 650.
                        string txtdraft = "";
                        //Set header for bill or return
                        if (transactionType == "R")
                            txtdraft = "160 ***RETURN - DRAFT  RETURN - DRAFT***";
                        else
                            txtdraft = "160 ***INVOICE - DRAFT  INVOICE - DRAFT***";

                        //Set placeholder for a duplicate txt
                        if (sh[0].PrtFlag == "Y")
                            txt += "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 DUPLICATE\r\n" +
                                DateTime.Now.ToString("MM/dd/yyyy") + "! U1 X " + txtdraft + "! U1 X 650 " + 
                                DateTime.Now.ToString("hh:mm:ss:tt",CultureInfo.InvariantCulture) + "\r\n";
                        else
                            txt += "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 " +
                                DateTime.Now.ToString("MM/dd/yyyy") + "! U1 X " + txtdraft + "! U1 X 650 " + 
                                DateTime.Now.ToString("hh:mm:ss:tt", CultureInfo.InvariantCulture) + "\r\n";

                        //Set header info
                        if (Print.IsBoarsHeadPurveyor(pr))
                        {
                            //Add the on company auth pursveyor line
                            txt += "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + pr[0].Name + "\r\n" +
                            "! U1 SETLP 7 0 20 ! U1 SETSP 0 An Authorized Local Purveyor of the Boar's Head Brand Products\r\n";
                        }
                        else
                        {
                            // Both branches end with the small-font SETLP; here nothing follows
                            // it, so the address appended next prints on that same small-font
                            // line.
                            txt += "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + pr[0].Name + "\r\n" +
                            "! U1 SETLP 7 0 20 ! U1 SETSP 0 ";
                        }

                        txt += pr[0].Address + "\r\n" +
                        pr[0].City + "," + pr[0].State + " " + pr[0].Zip + "\r\n" +
                        "Phone: " + pr[0].Phone + "\r\n";

                        // Ship To, Route and Bill To sit at x 0, 350 and 480 dots; the customer
                        // rows below use the same x values so they line up.
                        txt += "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Ship To ! U1 X 350 Route ! U1 X 480 Bill To\r\n" +
                            "! U1 X 0 ---------------------------------------------------------------------\r\n";

                        // The customer is printed under both Ship To and Bill To, with the truck
                        // code under Route.
                        txt += "! U1 SETBOLD 0 ! U1 X 0 " + cv[0].Name + " ! U1 X 350 " + pr[0].TruckCode + " ! U1 X 480 " + cv[0].Name + "\r\n " +
                            "! U1 X 0 " + cv[0].Address + " ! U1 X 480 " + cv[0].Address + "\r\n " +
                            "! U1 X 0 " + cv[0].City + ", " + cv[0].State + " " + cv[0].Zip + " ! U1 X 480 " + cv[0].City + ", " + cv[0].State + " " + cv[0].Zip + "\r\n " +
                            "! U1 X 0 " + cv[0].Phone1 + " ! U1 X 480 " + cv[0].Phone1 + "\r\n\r\n";

                        // Second header band; the values written under it reuse these x positions.
                        txt += "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Invoice No. ! U1 X 150 Ship Date ! U1 X 290 Terms ! U1 X 430 Department ! U1 X 580 PO ! U1 X 650 Vendor\r\n" +
                            "! U1 X 0 ---------------------------------------------------------------------\r\n";

                        txt += "! U1 SETBOLD 0 ! U1 X 0 " + sh[0].RefNo;
                        txt += "! U1 X 150 " + sh[0].ShipDate;
                        // Terms and department are optional: no terms row, a null DeptId or an
                        // unknown department leaves that cell blank; the terms code is passed
                        // through Truncate with 11.
                        List<Terms> t = await App.ItemRepo.GetTermsById(cv[0].TermsId);
                        if (t.Count > 0)
                        {
                            txt += " ! U1 X 300 " + Truncate(t[0].Code, 11);
                        }
                        if (cv[0].DeptId != null)
                        {
                            List<Depts> d = await App.ItemRepo.GetDeptById(cv[0].DeptId);
                            if (d.Count > 0)
                            {
                                txt += " ! U1 X 430 " + d[0].Name;
                            }
                        }
                        txt += " ! U1 X 580 " + sh[0].PO;
                        txt += " ! U1 X 650 " + cv[0].Vendor + " \r\n";

                        // The header is sent as one chunk and the buffer cleared, then there is a
                        // one-second pause before the column titles are built.
                        connection.Write(Encoding.UTF8.GetBytes(txt));
                        txt = "";

                        await Task.Delay(1000);

                        txt += "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 \r\n";
                        // i counts title columns written, pos is the x where the previous column
                        // started, and size is that column's width in characters.
                        int i = 0;
                        int size = 0;
                        int pos = 0;

                        // Titles run left to right, each starting at the previous start plus the
                        // previous width times 14 dots. E.g. ItemCode (8), Description20 (21),
                        // PickQty gives X 0, then 0+8*14 = 112, then 112+21*14 = 406.
                        // [calcTotPickQty] and [calcNetWgt] are shifted 25 dots right without
                        // moving later columns. [Upc] takes no column because it prints on its own
                        // row.
                        foreach (var col in columns)
                        {
                            // A column with no matching ColumnField writes nothing and adds no
                            // width.
                            ColumnField cobj = cfl.Where(arg => arg.Map == col.uniqueFieldName).FirstOrDefault();
                            if (cobj != null)
                            {
                                var bob = await App.ItemRepo.GetColumnsByName(col.invoiceStyleId,cobj.Map);
                                var bob2 = bob[0].fieldLabel;
                                if (cobj.Map != "[Upc]")
                                {
                                    if (i < 1)
                                    {
                                        txt += "! U1 X 0 " + cobj.Title + " ";
                                    }
                                    else
                                    {
                                        if (cobj.Map == "[calcTotPickQty]" || cobj.Map == "[calcNetWgt]")
                                        {
                                            txt += "! U1 X " + (pos + (size * 14) + 25) + " " + cobj.Title + " ";
                                        }
                                        else
                                        {
                                            txt += "! U1 X " + (pos + (size * 14)) + " " + cobj.Title + " ";
                                        }
                                    }
                                    if (i < 1)
                                    {
                                        pos = 0;
                                    }
                                    else
                                    {
                                        pos += size * 14;
                                    }
                                    size = cobj.Size;
                                    i++;
                                }
                            }
                        }

                        // Closes the title row with a rule and switches to normal weight for the
                        // detail lines.
                        txt += "! U1 SETMAG 0 0 ! U1 SETBOLD 1 \r\n" +
                            "! U1 X 0 ---------------------------------------------------------------------\r\n" +
                            "! U1 SETMAG 1 1 ! U1 SETBOLD 0 ";

                        // The total* sums cover sales lines; the totalNetPrc* sums cover the lines
                        // from the first return line on.
                        double totalCaseQty = 0;
                        double totalPcQty = 0;
                        double totalCaseCnt = 0;
                        double totalQty = 0;
                        double totalNetWeight = 0;
                        double totalGrossPrice = 0;
                        double totalNetPrice = 0;
                        double totalTare = 0;
                        double totalCents = 0;
                        double totalYldPrice = 0;
                        double totalYldCost = 0;
                        double totalOrdQty = 0;
                        double totalNetPrcCaseQty = 0;
                        double totalNetPrcPcQty = 0;
                        double totalNetPrcQtyCalc = 0;
                        double totalNetPrcWeight = 0;
                        double totalNetPrcPrice = 0;
                        // Pairs a total's key with the x of the column it belongs under. It is
                        // filled only while fixPos is true, that is during the first line. Columns
                        // with no total get an empty key, which the totals rows skip.
                        List<KeyValuePair<string, int>> fixPosList = new List<KeyValuePair<string,int>>();
                        var fixPosX = 0;
                        // Lines added since the last chunk was sent; every 10th line flushes the
                        // buffer.
                        var lineCount = 0;
                        var fixPos = true;
                        // Last reason printed, so a RETURNS heading is written only when the
                        // reason changes from one line to the next.
                        var lastReasonDescription = "";
                        // Turns true at the first LineType 1 line and never back, so every later
                        // line is summed into the return totals and has its net weight negated.
                        bool returnsStarted = false;
                        //Do all the lines... THE BIG ONE
                        foreach (var e in sls)
                        {
                            if (e.LineType == 1 && !returnsStarted) //First return line: the sales totals go above the returns
                            {
                                returnsStarted = true;
                                // The pending lines are sent before the Sales Totals row is built,
                                // so that row starts a fresh chunk.
                                connection.Write(Encoding.UTF8.GetBytes(txt));
                                txt = "";
                                await Task.Delay(1000);
                                // The totals reuse the x positions recorded on the first line,
                                // while the ExtPrice total is pinned at x 700. For type "R",
                                // quantities are multiplied by -1, and weight and money get a
                                // literal minus before the formatted text. E.g. totalQty 5 prints
                                // -5, and totalPrice 12.5 prints a minus before the currency text
                                // for 12.50.
                                txt += "\r\n ! U1 X 70 ! U1 SETSP 3 ! U1 SETBOLD 1 Sales Totals: ! U1 SETSP 0 ! U1 X 270 ";
                                foreach (var x in fixPosList)
                                {
                                    if (x.Key == "totalCaseQty")
                                    {
                                        if (transactionType == "R")
                                            txt += "! U1 X " + x.Value + " " + totalCaseQty * -1;
                                        else
                                            txt += "! U1 X " + x.Value + " " + totalCaseQty;
                                    }
                                    else if (x.Key == "totalPcQty")
                                    {
                                        if (transactionType == "R")
                                            txt += "! U1 X " + x.Value + " " + totalPcQty * -1;
                                        else
                                            txt += "! U1 X " + x.Value + " " + totalPcQty;
                                    }
                                    else if (x.Key == "totalQty")
                                    {
                                        if (transactionType == "R")
                                            txt += "! U1 X " + x.Value + " " + totalQty * -1;
                                        else
                                            txt += "! U1 X " + x.Value + " " + totalQty;
                                    }
                                    else if (x.Key == "totalNetWeight")
                                    {
                                        if (transactionType == "R")
                                            txt += "! U1 X " + x.Value +  " " + String.Format("-{0:0.00}", totalNetWeight);
                                        else
                                            txt += "! U1 X " + x.Value +  " " + String.Format("{0:0.00}", totalNetWeight);
                                    }
                                    else if (x.Key == "totalExtPrice")
                                    {
                                        if (transactionType == "R")
                                            txt += "! U1 X 700 " + String.Format("-{0:C2}", totalPrice);
                                        else
                                            txt += "! U1 X 700 " + String.Format("{0:C2}", totalPrice);
                                    }
                                    else if (x.Key == "totalOrdQty")
                                    {
                                        if (transactionType == "R")
                                            txt += "! U1 X " + x.Value + " " + totalOrdQty * -1;
                                        else
                                            txt += "! U1 X " + x.Value + " " + totalOrdQty;
                                    }
                                }
                                txt += "\r\n\r\n";
                            }

                            // Layout state is reset per line; fieldX counts the cells written on
                            // this line and field holds the total key of the current column.
                            var fieldX = 0;
                            size = 0;
                            pos = 0;
                            var field = "";
                            if (e.UnitType == "E") //Recalcs totals everytime if EA item
                            {
                                await App.ItemRepo.SlsLinRecalcE(e.SlsLinId);
                            }
                            else
                            {
                                await App.ItemRepo.SlsLinRecalc(e.SlsLinId);
                            }
                            // The recalculated line is read again and its ExtPrice rounded to
                            // cents and saved; that rounded value feeds the Amount cell and both
                            // price totals, so the cells and totals use the same figures.
                            var sl = await App.ItemRepo.GetSlsLinBySlsLinIdAsync(e.SlsLinId);
                            await App.ItemRepo.UpdateSlsLinExtPrice(e.SlsLinId, Math.Round(sl[0].ExtPrice, 2, MidpointRounding.AwayFromZero));

                            // Return drafts print a "RETURNS - reason" heading before a line whose
                            // reason differs from the previous one; a ReasonId with no row prints
                            // no heading.
                            if (transactionType == "R")
                            {
                                var rt = await App.ItemRepo.GetReasonByReasonId(e.ReasonId);
                                if (rt.Count > 0)
                                {
                                    if (lastReasonDescription == "")
                                    {
                                        txt += "! U1 X 0 RETURNS - " + rt[0].Description + "\r\n";
                                        lastReasonDescription = rt[0].Description;
                                    }
                                    else if (lastReasonDescription != rt[0].Description)
                                    {
                                        txt += "! U1 X 0 RETURNS - " + rt[0].Description + "\r\n";
                                        lastReasonDescription = rt[0].Description;
                                    }
                                }
                            }
                            //Get line items
                            bool shortShipGrey = false; //We want the extended grey out if its shipping less than ordered... if its pricingInQuestion, it doesnt need to be greyed out
                            // Each column fills cellText from the line, and the switch also sets
                            // field to the key its x is stored under for the totals row.
                            foreach (var col in columns)
                            {
                                field = "";

                                // Unmatched columns are skipped here as in the title row, keeping
                                // cells under their titles.
                                ColumnField cobj = cfl.Where(arg => arg.Map == col.uniqueFieldName).FirstOrDefault();
                                if (cobj == null)
                                {
                                    continue;
                                }

                                var cellText = "";
                                switch (cobj.Map)
                                {
                                    case "[ItemCode]":
                                        cellText = e.ItemCode;
                                        break;
                                    case "[Description20]":
                                        cellText = e.Description;
                                        break;
                                    case "[Description30]":
                                        cellText = e.Description;
                                        break;
                                    // Amount shows the rounded ExtPrice, with a leading minus on
                                    // return drafts.
                                    case "[ExtPrice]":
                                        field = "totalExtPrice";
                                        if (transactionType == "R")
                                            cellText = String.Format("-{0:C2}", Math.Round(sl[0].ExtPrice, 2, MidpointRounding.AwayFromZero)); 
                                        else
                                            cellText = String.Format("{0:C2}", Math.Round(sl[0].ExtPrice, 2, MidpointRounding.AwayFromZero));
                                        break;
                                    // shortShipGrey is set only by a Net Prc or Price column
                                    // written earlier on this line, so the cases-only quantity
                                    // appears only when such a column precedes this one in
                                    // fieldSequence. Otherwise the cell is cases times case count
                                    // plus pieces, e.g. 2*12+3 = 27.
                                    case "[calcTotOrdQty]":
                                        if (shortShipGrey)
                                        {
                                            cellText = e.CaseOrdQty + "";
                                        }
                                        else
                                        {
                                            cellText = e.CaseOrdQty * e.CaseCnt + e.OrdQty + "";
                                        }
                                        break;
                                    case "[CasePickQty]":
                                        field = "totalCaseQty";
                                        cellText = e.CasePickQty + "";
                                        break;
                                    case "[PickQty]":
                                        field = "totalPcQty";
                                        cellText = e.PickQty + "";
                                        break;
                                    // EA lines use pieces plus cases times case count, times the
                                    // item's standard weight, e.g. (3 + 2*12) * 1.5 = 40.50. Other
                                    // lines use gross weight minus tare. Both are negated on
                                    // return drafts or once the return section has started.
                                    case "[calcNetWgt]":
                                        field = "totalNetWeight";
                                        if (e.UnitType == "E")
                                        {
                                            var items = await App.ItemRepo.GetItemByItemIdAsync(e.ItemId);

                                            if (transactionType == "R" || returnsStarted) //Should we gray out this number
                                                cellText = (String.Format("{0:0.00}", ((e.PickQty + (e.CasePickQty * e.CaseCnt)) * items[0].StdWgt) * -1));
                                            else
                                                cellText = (String.Format("{0:0.00}", ((e.PickQty + (e.CasePickQty * e.CaseCnt)) * items[0].StdWgt)));
                                        }
                                        else
                                        {
                                            if (transactionType == "R" || returnsStarted) //Should we gray out this number
                                                cellText = (String.Format("{0:0.00}", ((e.GrossWgt - e.Tare) * -1)));
                                            else
                                                cellText = (String.Format("{0:0.00}", (e.GrossWgt - e.Tare)));
                                        }
                                        break;
                                    // Net price is the unit gross price minus cents off. For an EA
                                    // line picked only in cases on a case-priced style, it is the
                                    // case price, e.g. 12 * 2.50 - 0.25 = 29.75, and shortShipGrey
                                    // is set for the columns after it.
                                    case "[calcNetPrc]":
                                        //Case Pricing and Net Price and EA Items, we need a field to hold the true code which is F8Unit Net, but case pricePerEach
                                        //Use true price if its a case... EA and not pick qty, etc.
                                        if (e.UnitType == "E" && e.PickQty == 0 && e.CasePickQty > 0 && inv[0].casePricing) //Case Pricing and Case QTY and EA
                                        {
                                            shortShipGrey = true;
                                            cellText = String.Format("{0:C2}", (e.CaseCnt * e.GrossPrice) - e.CentsOff);
                                        }
                                        else
                                        {
                                            cellText = String.Format("{0:C2}", e.GrossPrice - e.CentsOff);
                                        }
                                        break;
                                    // Same case rule without cents off, e.g. 12 * 2.50 = 30.00;
                                    // other lines show GrossPrice as is.
                                    case "[calcPrice]":
                                        //Case Pricing and Net Price and EA Items, we need a field to hold the true code which is F8Unit Net, but case pricePerEach
                                        //Use true price if its a case... EA and not pick qty, etc.
                                        if (e.UnitType == "E" && e.PickQty == 0 && e.CasePickQty > 0 && inv[0].casePricing) //Case Pricing and Case QTY and EA
                                        {
                                            shortShipGrey = true;
                                            cellText = String.Format("{0:C2}", e.CaseCnt * e.GrossPrice);
                                        }
                                        else
                                        {
                                            cellText = String.Format("{0:C2}", e.GrossPrice);
                                        }
                                        break;
                                    // Cents off print only when CentsOff is positive and either
                                    // PromoPrcFlag reads "false", or it and PromoShowCents both
                                    // read "true" after NullSafeToLower; otherwise the cell stays
                                    // empty.
                                    case "[calcCents]":
                                        if ((NullSafeToLower(e.PromoPrcFlag) == "true" && NullSafeToLower(e.PromoShowCents) == "true" || NullSafeToLower(e.PromoPrcFlag) == "false") && e.CentsOff > 0)
                                        {
                                            cellText = String.Format("{0:C2}", e.CentsOff);
                                        }
                                        break;
                                    // Total pieces is cases times case count plus pieces, e.g.
                                    // 2*12+3 = 27, negated on return drafts.
                                    case "[calcTotPickQty]":
                                        field = "totalQty";
                                        if (transactionType == "R")
                                            cellText = (((e.CasePickQty * e.CaseCnt) + e.PickQty) * -1)  + "";
                                        else
                                            cellText = ((e.CasePickQty * e.CaseCnt) + e.PickQty) + "";
                                        break;
                                    // No cell for UPC; it is printed on its own row after the
                                    // columns.
                                    case "[Upc]":
                                        break;
                                    // UM shows CS after a case-priced price column on this line;
                                    // otherwise EA when UnitType contains E and LB for any other
                                    // unit type.
                                    case "[calcPriceUOM]":
                                        if (shortShipGrey)
                                        {
                                            cellText = "CS";
                                        }
                                        else
                                        {
                                            if (e.UnitType.Contains("E"))
                                            {
                                                cellText = "EA";
                                            }
                                            else
                                            {
                                                cellText = "LB";
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }

                                // Places the cell: the first cell of a line goes at x 0 and the
                                // rest follow the title arithmetic, including the 25-dot shift for
                                // total pieces and net weight; fixPosX holds the same x for the
                                // totals row.
                                if (cobj.Map != "[Upc]")
                                {
                                    // size is reset to 0 per line, so for the first cell the pos
                                    // arithmetic also yields 0.
                                    if (i < 1)
                                    {
                                        fixPosX = 0;
                                    }
                                    else
                                    {
                                        if (cobj.Map == "[calcTotPickQty]" || cobj.Map == "[calcNetWgt]")
                                        {
                                            fixPosX = (pos + (size * 14) + 25);
                                        }
                                        else
                                        {
                                            fixPosX = (pos + (size * 14));
                                        }
                                    }
                                    if (fieldX < 1)
                                    {
                                        // Each cell is cut to its ColumnField Truncate length,
                                        // which never exceeds its Size, so a cell stays inside its
                                        // column.
                                        txt += "! U1 X 0 " + Truncate(cellText, cobj.Truncate) + " ";
                                    }
                                    else
                                    {
                                        if (cobj.Map == "[calcTotPickQty]" || cobj.Map == "[calcNetWgt]")
                                        {
                                            txt += "! U1 X " + (pos + (size * 14) + 25) + " " + Truncate(cellText, cobj.Truncate) + " ";
                                        }
                                        else
                                        {
                                            txt += "! U1 X " + (pos + (size * 14)) + " " + Truncate(cellText, cobj.Truncate) + " ";
                                        }
                                    }
                                    if (i < 1)
                                    {
                                        pos = 0;
                                    }
                                    else
                                    {
                                        pos += size * 14;
                                    }
                                    size = cobj.Size;
                                    fieldX++;
                                    double trymove = 0;
                                    Double.TryParse(cellText, out trymove);
                                    //Send to list of columns position to use later
                                    if (fixPos)
                                        fixPosList.Add(new KeyValuePair<string, int>(field, fixPosX));
                                }
                            }

                            //Get if UPC is set for the column
                            if (columns.Find(x => x.uniqueFieldName == "[Upc]") != null && !inv[0].showBarcodes)
                            {
                                // When the style lists a [Upc] column but showBarcodes is off, the
                                // chain's own code for the item prints as a text row; an item with
                                // no chain code prints nothing.
                                var citems = await App.ItemRepo.GetChainItemsById(cv[0].ChainId,e.ItemId);
                                if (citems.Count > 0)
                                {
                                    var upc = "";
                                    // A code shorter than 12 characters has GetCheckSum's result
                                    // appended; longer codes print as stored.
                                    if (citems[0].ChainItem.Length < 12)
                                    {
                                        var chk = GetCheckSum(citems[0].ChainItem);
                                        upc = citems[0].ChainItem += chk;
                                    }
                                    else
                                        upc = citems[0].ChainItem;
                                    txt += "\r\n! U1 X 0 UPC: " + upc;
                                }
                            }
                            // With showBarcodes on, a UPC-A barcode is printed through a UTILITIES
                            // block with its digits spelled out below. A bold notice appears
                            // instead when the chain has no code for the item. This happens
                            // whether or not the style has a [Upc] column.
                            if (inv[0].showBarcodes)
                            {
                                var citems = await App.ItemRepo.GetChainItemsById(cv[0].ChainId, e.ItemId);
                                if (citems.Count > 0)
                                {
                                    var upc = "";
                                    if (citems[0].ChainItem.Length < 12)
                                    {
                                        var chk = GetCheckSum(citems[0].ChainItem);
                                        upc = citems[0].ChainItem += chk;
                                    }
                                    else
                                        upc = citems[0].ChainItem;
                                    txt += "! U1 X 0 \r\n" +
                                            "! UTILITIES \r\n" +
                                            "LEFT \r\n" +
                                            "BARCODE UPCA 2 1 45 0 20 " + upc + "\r\n" +
                                            "BARCODE-TEXT OFF \r\n" +
                                            "PRINT\r\n\r\n\r\n" +
                                            "! U1 X 0 " + "! U1 SETSP 4    " + upc + " " + "! U1 SETSP 0 \r\n";
                                }
                                else
                                {
                                    txt += "\r\n! U1 X 0 " + "! U1 SETBOLD 2 " + "UPC for item not found. " + "! U1 SETBOLD 0 \r\n";
                                }
                            }

                            // Sales lines feed the sales totals; from the first return line on,
                            // lines feed the return totals instead. Both use the rounded ExtPrice
                            // and the Net Wgt cell's weight rule, unsigned.
                            if (!returnsStarted)
                            {
                                //Save the current data for totals
                                totalCaseQty += e.CasePickQty;
                                totalPcQty += e.PickQty;
                                totalCaseCnt += e.CaseCnt;
                                totalQty += (e.CasePickQty * e.CaseCnt) + e.PickQty;

                                if (e.UnitType == "E")
                                {
                                    var items = await App.ItemRepo.GetItemByItemIdAsync(e.ItemId);
                                    totalNetWeight += ((e.PickQty + (e.CasePickQty * e.CaseCnt)) * items[0].StdWgt);
                                }
                                else
                                {
                                    totalNetWeight += e.GrossWgt - e.Tare;
                                }

                                totalGrossPrice += e.GrossPrice;
                                totalNetPrice += e.GrossPrice - e.CentsOff;
                                totalTare += e.Tare;
                                totalCents += e.CentsOff;
                                totalYldPrice += e.YieldPrice;
                                totalYldCost += e.ExtYield;
                                
                                totalPrice += Math.Round(sl[0].ExtPrice, 2, MidpointRounding.AwayFromZero);
                                totalOrdQty += e.OrdQty;
                            }
                            else //Nested line 2 with return reason code
                            {
                                totalNetPrcCaseQty += e.CasePickQty;
                                totalNetPrcPcQty += e.PickQty;
                                totalNetPrcQtyCalc += (e.CasePickQty * e.CaseCnt) + e.PickQty;

                                //Get the item
                                if (e.UnitType == "E")
                                {
                                    var items = await App.ItemRepo.GetItemByItemIdAsync(e.ItemId);
                                    totalNetPrcWeight += ((e.PickQty + (e.CasePickQty * e.CaseCnt)) * items[0].StdWgt);
                                }
                                else
                                {
                                    totalNetPrcWeight += e.GrossWgt - e.Tare;
                                }
                                totalNetPrcPrice += Math.Round(sl[0].ExtPrice, 2, MidpointRounding.AwayFromZero);
                            }

                            // Every 10th line the buffer is sent and a second passes before more
                            // text is built; other lines just end with a line break.
                            lineCount++;
                            if (lineCount == 10)
                            {
                                lineCount = 0;
                                connection.Write(Encoding.UTF8.GetBytes(txt));
                                txt = "";
                                await Task.Delay(1000);
                            }
                            else
                            {
                                txt += "\r\n"; //Get a carriage return to print down
                            }

                            // After the first line, positions are no longer recorded, so all
                            // totals rows follow the first line's layout.
                            fixPos = false;

                        } //End foree

                        //Last new line for sales totals
                        connection.Write(Encoding.UTF8.GetBytes(txt));
                        // After the last flush, exactly one totals row follows: Sales Totals when
                        // no return line appeared, or Return Totals when one did, since the sales
                        // totals were already printed at the switch.
                        txt = "";
                        await Task.Delay(1000);
                        if (returnsStarted == false)
                        {
                            txt += "\r\n ! U1 X 70 ! U1 SETSP 3 ! U1 SETBOLD 1 Sales Totals: ! U1 SETSP 0 ! U1 X 270 ";
                            foreach (var x in fixPosList)
                            {
                                if (x.Key == "totalCaseQty")
                                {
                                    if (transactionType == "R")
                                        txt += "! U1 X " + x.Value + " " + totalCaseQty * -1;
                                    else
                                        txt += "! U1 X " + x.Value + " " + totalCaseQty;
                                }
                                else if (x.Key == "totalPcQty")
                                {
                                    if (transactionType == "R")
                                        txt += "! U1 X " + x.Value + " " + totalPcQty * -1;
                                    else
                                        txt += "! U1 X " + x.Value + " " + totalPcQty;
                                }
                                else if (x.Key == "totalQty")
                                {
                                    if (transactionType == "R")
                                        txt += "! U1 X " + x.Value + " " + totalQty * -1;
                                    else
                                        txt += "! U1 X " + x.Value + " " + totalQty;
                                }
                                else if (x.Key == "totalNetWeight")
                                {
                                    if (transactionType == "R")
                                        txt += "! U1 X " + x.Value + " " + String.Format("-{0:0.00}", totalNetWeight);
                                    else
                                        txt += "! U1 X " + x.Value + " " + String.Format("{0:0.00}", totalNetWeight);
                                }
                                else if (x.Key == "totalExtPrice")
                                {
                                    if (transactionType == "R")
                                        txt += "! U1 X 700 " + String.Format("-{0:C2}", totalPrice);
                                    else
                                        txt += "! U1 X 700 " + String.Format("{0:C2}", totalPrice);
                                }
                                else if (x.Key == "totalOrdQty")
                                {
                                    if (transactionType == "R")
                                        txt += "! U1 X " + x.Value + " " + totalOrdQty * -1;
                                    else
                                        txt += "! U1 X " + x.Value + " " + totalOrdQty;
                                }
                            }
                            txt += "\r\n";
                        }
                        else
                        {
                            //Last new line for return totals
                            txt += "\r\n ! U1 X 70 ! U1 SETSP 3 ! U1 SETBOLD 1 Return Totals: ! U1 SETSP 0 ! U1 X 270 ";
                            // Return totals are always negated, whatever the transaction type, and
                            // the ordered quantity is left blank.
                            foreach (var x in fixPosList)
                            {
                                if (x.Key == "totalCaseQty")
                                {
                                    txt += "! U1 X " + x.Value + " " + totalNetPrcCaseQty * -1;
                                }
                                else if (x.Key == "totalPcQty")
                                {
                                    txt += "! U1 X " + x.Value + " " + totalNetPrcPcQty * -1;
                                }
                                else if (x.Key == "totalQty")
                                {
                                    txt += "! U1 X " + x.Value + " " + totalNetPrcQtyCalc * -1;
                                }
                                else if (x.Key == "totalNetWeight")
                                {
                                    txt += "! U1 X " + x.Value + " " + String.Format("-{0:0.00}", totalNetPrcWeight);
                                }
                                else if (x.Key == "totalExtPrice")
                                {
                                    txt += "! U1 X 700 " + String.Format("-{0:C2}", totalNetPrcPrice);
                                }
                            }
                            txt += "\r\n";
                        }

                        //Subtract the return total if there is a return section
                        if (returnsStarted == true)
                            totalPrice -= totalNetPrcPrice;

                        //Net sales line
                        if (transactionType == "R")
                        {
                            // Net Sales is sales minus returns after the subtraction above, e.g.
                            // 150.00 - 30.00 = 120.00; return drafts print it with a minus at x
                            // 702, other types at x 699.
                            txt += "\r\n ! U1 X 460 ! U1 SETBOLD 1 Net Sales: ! U1 SETSP 0 ! U1 X 702 " + String.Format("-{0:C2}", totalPrice);
                        }
                        else
                        {
                            txt += "\r\n ! U1 X 460 ! U1 SETBOLD 1 Net Sales: ! U1 SETSP 0 ! U1 X 699 " + String.Format("{0:C2}", totalPrice);
                        }

                        //Volume Disc Check
                        var spdisc = 0.00;
                        // The weight from GetVolumeDiscWgt picks a rate, multiplied in decimal.
                        // Rates are 2% from 50, 4% from 100, 5% from 300, 6% from 750 and 7% from
                        // 2500 up, and nothing below 50. E.g. 120 falls in the 4% tier: 120 * 0.04
                        // = 4.80, which is added to the discount amount.
                        if (cv[0].VolumeDisc)
                        {
                            //We want correct weight here, and prior to account for discount enhancements driven by volume
                            var wgt = await App.ItemRepo.GetVolumeDiscWgt(slshdrId); //Net weight over the terms day(s)
                            if (wgt >= 50 && wgt < 100)
                            {
                                spdisc = (double)Decimal.Multiply(wgt, System.Convert.ToDecimal(0.02));
                            }
                            else if (wgt >= 100 && wgt < 300)
                            {
                                spdisc = (double)Decimal.Multiply(wgt, System.Convert.ToDecimal(0.04));
                            }
                            else if (wgt >= 300 && wgt < 750)
                            {
                                spdisc = (double)Decimal.Multiply(wgt, System.Convert.ToDecimal(0.05));
                            }
                            else if (wgt >= 750 && wgt < 2500)
                            {
                                spdisc = (double)Decimal.Multiply(wgt, System.Convert.ToDecimal(0.06));
                            }
                            else if (wgt >= 2500)
                            {
                                spdisc = (double)Decimal.Multiply(wgt, System.Convert.ToDecimal(0.07));
                            }
                        }

                        //Discount total
                        if (cv[0].Discount + spdisc > 0)
                        {
                            // SetDiscount runs only while the header's PrtFlag is not "Y"; a
                            // duplicate only shows the amount.
                            if (sh[0].PrtFlag != "Y")
                            {
                                await App.ItemRepo.SetDiscount(slshdrId);
                            }
                            // Customer discount is a percentage of net sales plus the volume
                            // amount, e.g. 200.00 * 2/100 + 4.80 = 8.80, printed with a minus.
                            discAmt = totalPrice * (cv[0].Discount / 100) + spdisc;
                            txt += "\r\n ! U1 X 460 Discount: ! U1 X 699 " + String.Format("-{0:C2}", discAmt);
                        }
                        //Read the current header from sql
                        await App.ItemRepo.GetSlsHdrById(slshdrId);

                        //Surcharge Check
                        List<MobileAppExercise.Models.Surcharges> sc = await App.ItemRepo.GetSurchargeById(cv[0].surchargeId);
                        // A surcharge prints when a row matches the customer's surchargeId, with
                        // SetSurcharge called only when PrtFlag is not "Y". A percentage takes
                        // precedence over a flat amount, e.g. 2% of 200.00 is 4.00. A row with
                        // neither positive adds nothing.
                        if (sc.Count > 0)
                        {
                            if (sh[0].PrtFlag != "Y")
                            {
                                await App.ItemRepo.SetSurcharge(slshdrId);
                            }
                            if (sc[0].surchargePct > 0)
                            {
                                scAmt = totalPrice * (sc[0].surchargePct / 100);
                                txt += "\r\n ! U1 X 460 " + sc[0].surchargeName + "! U1 X 699 " + String.Format("{0:C2}", scAmt);
                            }
                            else if (sc[0].surchargeAmt > 0)
                            {
                                scAmt = sc[0].surchargeAmt;
                                txt += "\r\n ! U1 X 460 " + sc[0].surchargeName + "! U1 X 699 " + String.Format("{0:C2}", scAmt);
                            }
                        }

                        // Amount due is net sales minus discount plus surcharge, e.g. 200.00 -
                        // 8.80 + 4.00 = 195.20, with a leading minus on return drafts.
                        if (transactionType == "R")
                        {
                            txt += "\r\n ! U1 X 460 Total Amount Due: ! U1 X 702 " + String.Format("-{0:C2}", (totalPrice - discAmt + scAmt));
                        }
                        else
                        {
                            txt += "\r\n ! U1 X 460 Total Amount Due: ! U1 X 699 " + String.Format("{0:C2}", (totalPrice - discAmt + scAmt));
                        }

                        //Disclaimer
                        if (inv[0].showCustComments && cv[0].Comments != "" && cv[0].Comments != null)
                        {
                            // Each of the three comment blocks prints, cut to 50 characters, only
                            // when its style flag is on and the text is not empty; otherwise two
                            // blank lines go in its place.
                            txt += "\r\n";
                            txt += " ! U1 X 0 " + Truncate(cv[0].Comments, 50) + "\r\n";
                        }
                        else
                        {
                            txt += "\r\n\r\n";
                        }
                        if (inv[0].showChainComments && ch[0].Comments != "" && ch[0].Comments != null)
                        {
                            txt += "\r\n";
                            txt += " ! U1 X 0 " + Truncate(ch[0].Comments, 50) + "\r\n";
                        }
                        else
                        {
                            txt += "\r\n\r\n";
                        }
                        if (inv[0].showComments && pr[0].Comments != "" && pr[0].Comments != null)
                        {
                            txt += "\r\n";
                            txt += " ! U1 X 0 " + Truncate(pr[0].Comments, 50) + "\r\n\r\n";
                        }
                        else
                        {
                            txt += "\r\n\r\n";
                        }

                        txt += "\r\n ! U1 X 0 *Note - This is NOT a bill, it is an invoice draft \r\n\r\n";

                        connection.Open();
                        try
                        {
                            try
                            {
                                connection.Open();
                                // The closing text is sent, then the printer is put back in
                                // line-print CPCL mode before the signature and thank-you lines.
                                connection.Write(Encoding.UTF8.GetBytes(txt));
                                var sigLine = "";
                                // The signature line prints when the style's SigLine is 1 unless
                                // the type is "O"; otherwise only a line break is written.
                                if (inv[0].SigLine == 1 && transactionType != "O")
                                {
                                    sigLine += "! U1 SETMAG 0 0 ! U1 SETLP 7 0 24 Signature: ________________________________________________________\r\n";
                                }
                                else
                                {
                                    sigLine = "\r\n";
                                }

                                if (inv[0].ThankYou == 1)
                                {
                                    sigLine += "! U1 SETLP 7 0 24 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 " + "                              Thank you ";
                                }
                                connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                                connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));
                                connection.Write(Encoding.UTF8.GetBytes(sigLine));
                                // Blank lines after the last text feed paper past it.
                                connection.Write(Encoding.UTF8.GetBytes("    \r\n\r\n\r\n\r\n\r\n\r\n\r\n"));
                                // The print counts as successful only after the backup completes;
                                // an exception from the backup is reported as a printing error.
                                await Backup.DoBackup();
                                success = true;
                                Log.Information("{@Transaction} printed to {Printer}", sh, pr[0].MacAddress);
                            }
                            catch (Exception ex)
                            {
                                // Failures while writing the closing text are logged with the
                                // header and printer and shown as an alert; the finally block
                                // still closes the connection if it is connected.
                                Log.Error("There was an {@Error} printing {@Transaction} to {Printer}", ex, sh, pr[0].MacAddress);
                                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an issue printing.", ErrorOptions.TEXT);
                            }
                        }
                        finally
                        {
                            if (connection.Connected == true)
                                connection.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any earlier failure, such as an empty lookup or a write error in the
                        // body, closes the connection if one was obtained, then logs and alerts.
                        connection?.Close();
                        Log.Error("There was an {@Error} printing to {Printer}", ex, pr[0].MacAddress);
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an issue printing.", ErrorOptions.TEXT);
                    }
                }
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "Please set your Truck Code in Settings before printing.", ErrorOptions.TEXT);
            }
            // Reached after every handled outcome, so the nav bar and page input come back whether
            // or not printing succeeded.
            Shell.SetNavBarIsVisible(page, true);
            page.Content.IsEnabled = true;
            return success;
        }
    } //End class
}
