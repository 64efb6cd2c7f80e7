/*
 * Prints a sales transaction (an order, an invoice or a return) to a Bluetooth label printer.
 * Afterwards it records the result in the local repository. It loads the header, customer, chain,
 * invoice style, column layout and line items. It then builds printer command text, either as a
 * short fixed-layout order form or as an invoice/return laid out by the chain's invoice-style
 * columns, and writes it to the connection in pieces with pauses between them. Once printing
 * succeeds, it asks the user to confirm the print or Dex the invoice, then updates inventory,
 * customer balance, transaction balance and print flag. It may call itself again for a reprint or
 * a second copy, guarded by the class's static printCopy flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using System.Threading.Tasks;
using MobileAppExercise.Models;
using System.Globalization;
using XamarinPrintStation;
using Serilog;
using System.Security.Cryptography;

namespace MobileAppExercise
{
    public static partial class Print
    {
        /// <summary>
        /// Returns true only when every write reached the end of the inner try without an
        /// exception. transactionType "O" gives the order layout, "R" a return (quantities and
        /// money printed negated) and any other value, such as "I", an invoice. The page stays
        /// locked from here until the end, and the navigation bar is hidden while the print runs.
        /// </summary>
        public static async Task<bool> PrintTransaction(ContentPage page, int slshdrId, string transactionType)
        {

            Shell.SetNavBarIsVisible(page, false);
            page.Content.IsEnabled = false;
            bool printResult = false;
            bool printBackupCopy = false;
            bool dex = false;
            // The first control row holds the printer address, logo, company header, truck code
            // and comments. An empty list means no printer data is set up at all and skips
            // straight to the truck-code message.
            List<Control> controlData = await App.ItemRepo.GetControlData();
            // fieldList maps each column key (Map) to the title, width in characters (Size) and
            // truncation length used when laying out invoice columns; a selected column whose key
            // is not in this list is never printed.
            List<ColumnField> fieldList = new ColumnField().FieldList();
            // extPriceTotal, discountAmount and surchargeAmt are filled in by whichever layout
            // branch runs. They are read again after printing to set the customer and transaction
            // balances, so they must hold their final values by then. surchargeAmt is nullable but
            // starts at 0 and is only ever given non-null values, so the later .Value reads are
            // defined.
            double extPriceTotal = 0;
            double discountAmount = 0;
            double? surchargeAmt = 0;
            if (controlData.Count > 0)
            {
                // A null or empty MacAddress means no printer has been paired. The method then
                // only shows the error and returns false.
                if (controlData[0].MacAddress is null || controlData[0].MacAddress == "")
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "You are not connected to a printer.\n\nConnect to a printer by navigating to Settings --> Connect Printer, and try again.", ErrorOptions.TEXT);
                }
                else
                {
                    // Declared outside the try so the outer catch can close a half-opened
                    // connection with connection?.Close().
                    Zebra.Sdk.Comm.Connection connection = null;
                    try
                    {
                        connection = DependencyService.Get<IConnectionManager>().GetBluetoothConnection(controlData[0].MacAddress);
                        connection.Close();
                        // Each lookup below indexes [0] without a count check, so a missing
                        // header, customer, chain or style row throws. The outer catch then
                        // handles it, and printResult stays false.
                        List<SlsHdrDisplay> slshdr = await App.ItemRepo.GetSlsHdrByIdAsync(slshdrId);
                        List<Customers> itemCustomer = await App.ItemRepo.GetItemCustomerByIdAsync(slshdr[0].CustomerId);
                        var chain = await App.ItemRepo.GetChainByChainId(itemCustomer[0].ChainId);
                        var invoiceStyles = await App.ItemRepo.GetInvoiceStylesById(chain[0].InvoiceStyle);
                        var itemColumns = await App.ItemRepo.GetColumns(chain[0].InvoiceStyle);
                        // fieldSequence fixes the left-to-right order of the invoice columns, both
                        // in the header row and in every item row. It also decides which column is
                        // seen first within a row, which matters for the casePriced flag set
                        // further down.
                        List<Columns> selectedColumns = itemColumns.OrderBy(o => o.fieldSequence).ToList();
                        List<SlsLin> slsLinItems;
                        // The dex flag changes what happens after a successful print: the confirm
                        // path skips its balance updates, and the Dex prompt block at the end
                        // performs them instead.
                        if (itemCustomer[0].Dex)
                        {
                            dex = true;
                        }
                        // Lines with zero quantities are dropped only for invoices on chains that
                        // ask for it; orders and returns always load every line.
                        if (chain[0].SuppressZeros && transactionType == "I")
                        {
                            slsLinItems = await App.ItemRepo.GetSlsLinSuppressZerosAsync(slshdrId);
                        }
                        else
                        {
                            slsLinItems = await App.ItemRepo.GetSlsLinAsync(slshdrId);
                        }
                        // A duplicate copy is requested when the customer's PrtInvoice2x text
                        // lower-cases to "true". Orders never get one. The copy itself is printed
                        // by the recursive call near the end of the method.
                        if (NullSafeToLower(itemCustomer[0].PrtInvoice2x) == "true" && transactionType != "O")
                        {
                            printBackupCopy = true;
                        }
                        // "^XZ" is the ZPL end-of-format command appended to the stored logo so
                        // the printer closes the label.
                        string zplData = controlData[0].logoZPL + "^XZ";
                        string textData = "";

                        connection.Open();
                        // When a logo is wanted, the printer is first switched to ZPL with
                        // continuous media and a 350-dot label length, the logo is sent, and then
                        // the next two writes switch it back. Those writes run either way, so the
                        // text that follows is always sent in line-print mode.
                        if (controlData[0].PrintLogo)
                        {
                            connection.Write(UTF8Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"zpl\"\r\n"));
                            connection.Write(UTF8Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"zpl\"\r\n"));
                            connection.Write(UTF8Encoding.UTF8.GetBytes("! U1 setvar \"epl.media_type\" \"continuous\"\r\n"));
                            connection.Write(UTF8Encoding.UTF8.GetBytes("! U1 setvar \"ezpl.media_type\" \"continuous\"\r\n"));
                            connection.Write(UTF8Encoding.UTF8.GetBytes("! U1 setvar \"zpl.label_length\" \"350\"\r\n"));
                            connection.Write(UTF8Encoding.UTF8.GetBytes(zplData));
                        }
                        connection.Write(UTF8Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                        connection.Write(UTF8Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));
                        // Order branch: prints a simple ORDER form with fixed columns for item,
                        // description, cases and eaches. It does not use the invoice-style
                        // columns.
                        if (transactionType == "O")
                        {
                            // The date uses the current culture and the time uses the invariant
                            // culture with a colon before AM/PM. For example, 3:07:45 in the
                            // afternoon prints as "03:07:45:PM".
                            textData += "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 " + DateTime.Now.ToString("MM/dd/yyyy") + "! U1 X 350 ORDER ! U1 X 650 " + DateTime.Now.ToString("hh:mm:ss:tt", CultureInfo.InvariantCulture) + "\r\n";
                            // Both header variants print the control record's name, address,
                            // city/state/zip and phone. The first one adds one extra fixed line
                            // under the name.
                            if (IsBoarsHeadPurveyor(controlData))
                            {
                                textData += "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + controlData[0].Name + "\r\n" +
                                    "! U1 SETLP 7 0 20 ! U1 SETSP 0 An Authorized Local Purveyor of the Boar's Head Brand Products\r\n" +
                                    controlData[0].Address + "\r\n" +
                                    controlData[0].City + "," + controlData[0].State + " " + controlData[0].Zip + "\r\n" +
                                    "Phone: " + controlData[0].Phone + "\r\n";
                            }
                            else
                            {
                                textData += "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + controlData[0].Name + "\r\n" +
                                "! U1 SETLP 7 0 20 ! U1 SETSP 0 " + controlData[0].Address + "\r\n" +
                                controlData[0].City + "," + controlData[0].State + " " + controlData[0].Zip + "\r\n" +
                                "Phone: " + controlData[0].Phone + "\r\n";
                            }
                            textData += "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Order ! U1 X 120 Date ! U1 X 270 Customer ! U1 X 400 Name\r\n" +
                                "! U1 X 0 ---------------------------------------------------------------------\r\n" +
                                "! U1 SETBOLD 0 ! U1 X 0 " + slshdr[0].RefNo + " ! U1 X 120 " + slshdr[0].ShipDate + " ! U1 X 270 " + itemCustomer[0].CustomerCode + "  ! U1 X 400 " + itemCustomer[0].Name + "\r\n\r\n\r\n";
                            textData += "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 \r\n" +
                                "! U1 X 0 Item ! U1 X 100 Description ! U1 X 450 Case ! U1 X 550 Each \r\n " +
                                "! U1 SETMAG 0 0 ! U1 SETBOLD 1 ! U1 X 0 ---------------------------------------------------------------------\r\n";
                            // Running totals printed on the "Total Qty" line under the item rows.
                            int caseTotal = 0;
                            int eachTotal = 0;
                            textData += "! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 SETBOLD 0 ";
                            foreach (var line in slsLinItems)
                            {
                                // Converts the ordered quantity to eaches and then back into whole
                                // cases plus leftover eaches. Example: CaseOrdQty 2, CaseCnt 12,
                                // OrdQty 15 gives 39 eaches, printed as 3 cases and 3 each. When
                                // CaseCnt is 0 both printed quantities stay 0, which also avoids
                                // dividing by zero.
                                int orderedQty = line.CaseOrdQty * line.CaseCnt + line.OrdQty;
                                int caseQty = 0;
                                int eachQty = 0;
                                if (line.CaseCnt > 0)
                                {
                                    caseQty = (orderedQty / line.CaseCnt);
                                    eachQty = (orderedQty % line.CaseCnt);
                                }
                                // Each row is one line: item code cut to 10 characters,
                                // description to 28, the two quantities, and an underscore blank
                                // at X 650.
                                textData += "! U1 X 0 " + Truncate(line.ItemCode, 10) + " ! U1 X 100 " + Truncate(line.Description, 28) + " ! U1 X 450 " + Truncate(caseQty.ToString(), 10) + " ! U1 X 550 " + Truncate(eachQty.ToString(), 10) + " ! U1 X 650 " + Truncate("_____________", 15) + "\r\n";
                                caseTotal += caseQty;
                                eachTotal += eachQty;
                                // For orders, extPriceTotal is the plain sum of the lines' stored
                                // ExtPrice, with no per-line recalculation or rounding.
                                extPriceTotal += line.ExtPrice;
                            }
                            textData += "\r\n\r\n ! U1 X 100 ! U1 SETSP 5 ! U1 SETBOLD 1 Total Qty: ! U1 SETSP 0 ! U1 X 450 " + Truncate(caseTotal.ToString(), 10) + " ! U1 X 550 " + Truncate(eachTotal.ToString(), 10) + "\r\n\r\n\r\n";
                            // Discount, surcharge and balance are written only on the first print
                            // of an order. A reprint (PrtFlag "Y") leaves the stored values alone,
                            // so discountAmount and surchargeAmt stay 0 for the later balance
                            // steps.
                            if (slshdr[0].PrtFlag != "Y")
                            {
                                if (itemCustomer[0].Discount > 0)
                                {
                                    // Discount is a percentage. For example, Discount 5 on an
                                    // extPriceTotal of 200.00 gives a discount of 10.00.
                                    discountAmount = extPriceTotal * (itemCustomer[0].Discount / 100);

                                    await App.ItemRepo.SetDiscount(slshdrId);
                                }
                                if (itemCustomer[0].surchargeId != null)
                                {
                                    List<SlsHdr> sls = await App.ItemRepo.GetSlsHdrById(slshdrId);
                                    List<Surcharges> surcharges = await App.ItemRepo.GetSurchargeById(itemCustomer[0].surchargeId);
                                    if (surcharges.Count > 0)
                                    {
                                        // A percentage surcharge wins over a fixed amount. With 3
                                        // percent on 200.00 the surcharge is 6.00. If both are 0
                                        // the amount stays 0, but SetSurcharge is still called.
                                        if (surcharges[0].surchargePct > 0)
                                        {
                                            surchargeAmt = extPriceTotal * (surcharges[0].surchargePct / 100);
                                        }
                                        else if (surcharges[0].surchargeAmt > 0)
                                        {
                                            surchargeAmt = surcharges[0].surchargeAmt;
                                        }
                                        await App.ItemRepo.SetSurcharge(slshdrId);
                                    }
                                    sls = null;
                                }
                                // The stored balance is ext total minus discount plus surcharge.
                                // For example, 200.00 - 10.00 + 6.00 = 196.00.
                                await App.ItemRepo.UpdateTrxBalance(slshdrId, (extPriceTotal - discountAmount) + surchargeAmt.Value);
                            }
                        }
                        else
                        {
                            // Invoice and return branch: the header is recalculated first, and its
                            // TrxBalance is rounded and written back before anything is printed.
                            await App.ItemRepo.SlsHdrRecalc(slshdrId);
                            List<SlsHdr> iSlsHeader = await App.ItemRepo.GetSlsHdrById(slshdrId);
                            // Rounds away from zero to cents. For example, 12.125 becomes 12.13
                            // instead of the banker's-rounding result 12.12.
                            await App.ItemRepo.UpdateTrxBalance(slshdrId, Math.Round(iSlsHeader[0].TrxBalance, 2, MidpointRounding.AwayFromZero));
                            string trxType = "INVOICE";
                            if (transactionType == "R")
                                trxType = "RETURN";
                            // A header already flagged as printed gets "DUPLICATE" on its first
                            // line. In that case the time sits at X 700 rather than X 650.
                            if (slshdr[0].PrtFlag == "Y")
                            {

                                textData += "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 DUPLICATE\r\n" + DateTime.Now.ToString("MM/dd/yyyy") + "! U1 X 350 " + trxType + "! U1 X 700 " + DateTime.Now.ToString("hh:mm:ss:tt", CultureInfo.InvariantCulture) + "\r\n";
                            }
                            else
                            {
                                textData += "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 " + DateTime.Now.ToString("MM/dd/yyyy") + "! U1 X 350 " + trxType + "! U1 X 650 " + DateTime.Now.ToString("hh:mm:ss:tt", CultureInfo.InvariantCulture) + "\r\n";
                            }
                            // Only the first line under the name differs between the two variants;
                            // the address block appended next is shared by both.
                            if (IsBoarsHeadPurveyor(controlData))
                            {
                                textData += "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + controlData[0].Name + "\r\n" +
                                    "! U1 SETLP 7 0 20 ! U1 SETSP 0 An Authorized Local Purveyor of the Boar's Head Brand Products\r\n";
                            }
                            else
                            {
                                textData += "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + controlData[0].Name + "\r\n" +
                                "! U1 SETLP 7 0 20 ! U1 SETSP 0 ";
                            }
                            textData += controlData[0].Address + "\r\n" +
                                controlData[0].City + "," + controlData[0].State + " " + controlData[0].Zip + "\r\n" +
                                "Phone: " + controlData[0].Phone + "\r\n";
                            textData += "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Ship To ! U1 X 350 Route ! U1 X 480 Bill To\r\n" +
                                "! U1 X 0 ---------------------------------------------------------------------\r\n";
                            // Ship To and Bill To are both filled from the same customer record,
                            // and the route column shows the truck code from control data.
                            textData += "! U1 SETBOLD 0 ! U1 X 0 " + itemCustomer[0].Name + " ! U1 X 350 " + controlData[0].TruckCode + " ! U1 X 480 " + itemCustomer[0].Name + "\r\n" +
                                " ! U1 X 0 " + itemCustomer[0].Address + " ! U1 X 480 " + itemCustomer[0].Address + "\r\n" +
                                " ! U1 X 0 " + itemCustomer[0].City + ", " + itemCustomer[0].State + " " + itemCustomer[0].Zip + " ! U1 X 480 " + itemCustomer[0].City + ", " + itemCustomer[0].State + " " + itemCustomer[0].Zip + "\r\n" +
                                " ! U1 X 0 " + itemCustomer[0].Phone1 + " ! U1 X 480 " + itemCustomer[0].Phone1 + "\r\n\r\n";
                            textData += "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Invoice No. ! U1 X 150 Ship Date ! U1 X 290 Terms ! U1 X 430 Department ! U1 X 580 PO ! U1 X 650 Vendor\r\n" +
                                "! U1 X 0 ---------------------------------------------------------------------\r\n";

                            textData += "! U1 SETBOLD 0 ! U1 X 0 " + slshdr[0].RefNo;
                            textData += "! U1 X 150 " + slshdr[0].ShipDate;
                            // Terms and department are optional. A missing terms row or a null
                            // DeptId simply leaves that column blank on the line.
                            var terms = await App.ItemRepo.GetTermsById(itemCustomer[0].TermsId);
                            // The terms text is cut to 11 characters and placed at X 300, ten dots
                            // right of its header at X 290.
                            if (terms.Count > 0) { textData += " ! U1 X 300 " + Truncate(terms[0].Code, 11); };
                            if (itemCustomer[0].DeptId != null)
                            {
                                var dept = await App.ItemRepo.GetDeptById(itemCustomer[0].DeptId);
                                if (dept.Count > 0) { textData += " ! U1 X 430 " + dept[0].Name; };
                            }
                            textData += " ! U1 X 580 " + slshdr[0].PO;
                            textData += " ! U1 X 650 " + itemCustomer[0].Vendor + " \r\n";
                            // The header block is sent on its own and followed by a one-second
                            // pause before the column rows are built. The buffer is then cleared
                            // so nothing is sent twice.
                            connection.Write(UTF8Encoding.UTF8.GetBytes(textData));
                            textData = "";
                            await Task.Delay(1000);
                            textData += "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 \r\n";
                            // cols counts the printed header columns. colSpaces is the x position
                            // where the previous column started, and colSizes is the previous
                            // column's width in characters. Each character is taken as 14 dots
                            // wide.
                            int cols = 0;
                            int colSizes = 0;
                            int colSpaces = 0;

                            foreach (var col in selectedColumns)
                            {
                                var colTitle = fieldList.Where(arg => arg.Map == col.uniqueFieldName).FirstOrDefault();
                                // A column key missing from fieldList is skipped completely. It
                                // takes no position, so the columns after it close up.
                                if (colTitle == null)
                                {
                                    continue;
                                }
                                var columns = await App.ItemRepo.GetColumnsByName(col.invoiceStyleId, colTitle.Map);
                                string fieldLabel = columns[0].fieldLabel;
                                // The UPC column is not placed on the row; it is printed on its
                                // own line after each item, so it takes no x position here.
                                if (colTitle.Map != "[Upc]")
                                {
                                    // Worked layout with widths 10, 20 and 8: the first title is
                                    // at X 0, the second at 0 + 10*14 = 140, and the third at 140
                                    // + 20*14 = 420. After each title, colSpaces moves to where
                                    // that title started.
                                    if (cols < 1)
                                    {
                                        textData += "! U1 X 0 " + colTitle.Title + " ";
                                    }
                                    else
                                    {
                                        // Total pick quantity and net weight titles are pushed 25
                                        // dots right of their computed spot. That extra 25 is not
                                        // added into colSpaces, so it does not shift the columns
                                        // after them.
                                        if (colTitle.Map == "[calcTotPickQty]" || colTitle.Map == "[calcNetWgt]")
                                        {
                                            textData += "! U1 X " + (colSpaces + (colSizes * 14) + 25) + " " + colTitle.Title + " ";
                                        }
                                        else
                                        {
                                            textData += "! U1 X " + (colSpaces + (colSizes * 14)) + " " + colTitle.Title + " ";
                                        }
                                    }
                                    if (cols < 1)
                                    {
                                        colSpaces = 0;
                                    }
                                    else
                                    {
                                        colSpaces = colSpaces + (colSizes * 14);
                                    }
                                    colSizes = colTitle.Size;

                                    cols++;
                                }
                            }
                            textData += "! U1 SETMAG 0 0 ! U1 SETBOLD 1 \r\n" +
                                "! U1 X 0 ---------------------------------------------------------------------\r\n" +
                                "! U1 SETMAG 1 1 ! U1 SETBOLD 0 ";

                            // Filled from the first item only: for each printed column it holds
                            // the total key (empty for columns without a total) and the x position
                            // of that column. The totals lines use it to line each sum up under
                            // its column.
                            List<KeyValuePair<string, int>> totalLabels = new List<KeyValuePair<string, int>>();

                            double total = 0;

                            double totalCaseQty = 0;
                            double totalPcQty = 0;
                            double totalCaseCnt = 0;
                            double totalQty = 0;

                            double netWeightPrint = 0;
                            double grossPricePrint = 0;
                            double netPricePrint = 0;
                            double extPricePrint = 0;
                            double tarePrint = 0;
                            double centsPrint = 0;
                            double yieldPricePrint = 0;
                            double extYieldPrint = 0;
                            double totalOrdqtyPrint = 0;

                            // The Ret counters collect the same sums for lines after the first
                            // return line, so sales and returns are totalled separately.
                            double totalCaseQtyRet = 0;
                            double totalPcQtyRet = 0;
                            double totalQtyRet = 0;
                            double netWeightPrintRet = 0;
                            double extPricePrintRet = 0;

                            int labelLines = 0;
                            bool firstItem = true;
                            string reasonDescription = "";
                            // Becomes true at the first line with LineType 1 and never turns back.
                            // Every later line is then treated as a return, whatever its own
                            // LineType.
                            bool returnsStarted = false;



                            // Builds one or more printed lines per item. The invoice-style columns
                            // come first, then an optional UPC text or barcode, then a line break
                            // or a flush.
                            foreach (var item in slsLinItems)
                            {
                                // When returns begin, the pending sales rows are flushed and a
                                // "Sales Totals" line is printed from the sums gathered so far.
                                // The return rows then follow under it.
                                if (item.LineType == 1 && !returnsStarted)
                                {
                                    returnsStarted = true;
                                    connection.Write(UTF8Encoding.UTF8.GetBytes(textData));
                                    textData = "";
                                    await Task.Delay(1000);

                                    textData += "\r\n ! U1 X 70 ! U1 SETSP 3 ! U1 SETBOLD 1 Sales Totals: ! U1 SETSP 0 ! U1 X 270 ";
                                    foreach (var label in totalLabels)
                                    {
                                        switch (label.Key)
                                        {
                                            case "totalCaseQty":
                                                if (transactionType == "R")
                                                {
                                                    // On a return transaction every quantity total is
                                                    // printed negated, for example 12 cases prints as
                                                    // -12.
                                                    textData += "! U1 X " + label.Value + " " + (totalCaseQty * -1);
                                                }
                                                else
                                                {
                                                    textData += "! U1 X " + label.Value + " " + totalCaseQty;
                                                }
                                                break;
                                            case "totalPcQty":
                                                if (transactionType == "R")
                                                {
                                                    textData += "! U1 X " + label.Value + " " + (totalPcQty * -1);
                                                }
                                                else
                                                {
                                                    textData += "! U1 X " + label.Value + " " + totalPcQty;
                                                }
                                                break;
                                            case "totalQty":
                                                if (transactionType == "R")
                                                {
                                                    textData += "! U1 X " + label.Value + " " + (totalQty * -1);
                                                }
                                                else
                                                {
                                                    textData += "! U1 X " + label.Value + " " + totalQty;
                                                }
                                                break;
                                            case "totalNetWeight":
                                                if (transactionType == "R")
                                                {
                                                    // Net weight and money are negated by putting a
                                                    // literal "-" in front of the formatted value rather
                                                    // than by multiplying.
                                                    textData += "! U1 X " + label.Value + " " + string.Format("-{0:0.00}", netWeightPrint);
                                                }
                                                else
                                                {
                                                    textData += "! U1 X " + label.Value + " " + string.Format("{0:0.00}", netWeightPrint);
                                                }
                                                break;
                                            case "totalExtPrice":
                                                if (transactionType == "R")
                                                {
                                                    // The extended price total is always placed at X
                                                    // 700, whatever x position was stored for that
                                                    // column.
                                                    textData += "! U1 X 700 " + string.Format("-{0:C2}", extPriceTotal);
                                                }
                                                else
                                                {
                                                    textData += "! U1 X 700 " + string.Format("{0:C2}", extPriceTotal);
                                                }
                                                break;
                                            case "totalOrdQty":
                                                if (transactionType == "R")
                                                {
                                                    textData += "! U1 X " + label.Value + " " + (totalOrdqtyPrint * -1);
                                                }
                                                else
                                                {
                                                    textData += "! U1 X " + label.Value + " " + totalOrdqtyPrint;
                                                }
                                                break;
                                        }
                                    }
                                    textData += "\r\n\r\n";

                                }
                                // Position tracking is reset for every item; the shared cols count
                                // from the header loop is what makes the first cell land at X 0.
                                int itemCols = 0;
                                colSizes = 0;
                                colSpaces = 0;
                                string fieldname = "";
                                // Each-priced lines ("E") and all other lines go through different
                                // recalculations. The line is then reread so the freshly computed
                                // ExtPrice is the value that gets rounded, stored, printed and
                                // totalled.
                                if (item.UnitType == "E")
                                {
                                    await App.ItemRepo.SlsLinRecalcE(item.SlsLinId);

                                }
                                else
                                {

                                    await App.ItemRepo.SlsLinRecalc(item.SlsLinId);
                                }
                                List<SlsLin> sll = await App.ItemRepo.GetSlsLinBySlsLinIdAsync(item.SlsLinId);
                                await App.ItemRepo.UpdateSlsLinExtPrice(item.SlsLinId, Math.Round(sll[0].ExtPrice, 2, MidpointRounding.AwayFromZero));

                                // A "RETURNS - reason" heading is printed before the first return
                                // line and again each time the reason text differs from the line
                                // before. Consecutive lines with the same reason share one
                                // heading, and a line with no reason row prints none.
                                if (transactionType == "R" || returnsStarted)
                                {
                                    List<Reason> reasons = await App.ItemRepo.GetReasonByReasonId(item.ReasonId);
                                    if (reasons.Count > 0)
                                    {
                                        if (reasonDescription == "")
                                        {
                                            textData += "! U1 X 0 RETURNS - " + reasons[0].Description + "\r\n";
                                            reasonDescription = reasons[0].Description;
                                        }
                                        else
                                        {
                                            if (reasonDescription != reasons[0].Description)
                                            {
                                                textData += "! U1 X 0 RETURNS - " + reasons[0].Description + "\r\n";
                                                reasonDescription = reasons[0].Description;
                                            }
                                        }

                                    }
                                }
                                // Set by the net price or price column when the line is sold by
                                // the case. Only columns that come after that one in fieldSequence
                                // see it, such as ordered quantity and price unit.
                                bool casePriced = false;
                                foreach (var col in selectedColumns)
                                {
                                    fieldname = "";
                                    var colTitle = fieldList.Where(arg => arg.Map == col.uniqueFieldName).FirstOrDefault();
                                    if (colTitle == null)
                                    {
                                        continue;
                                    }
                                    string cellText = "";
                                    switch (colTitle.Map)
                                    {
                                        case "[ItemCode]":
                                            cellText = item.ItemCode;
                                            break;
                                        // Ext price uses the reread line value rounded to cents.
                                        // On return transactions and return lines it is shown with
                                        // a leading minus.
                                        case "[ExtPrice]":
                                            fieldname = "totalExtPrice";
                                            if (transactionType == "R" || returnsStarted)
                                            {
                                                cellText = string.Format("-{0:C2}", Math.Round(sll[0].ExtPrice, 2, MidpointRounding.AwayFromZero));
                                            }
                                            else
                                            {
                                                cellText = string.Format("{0:C2}", Math.Round(sll[0].ExtPrice, 2, MidpointRounding.AwayFromZero));
                                            }
                                            break;
                                        case "[Description20]":
                                            cellText = item.Description;
                                            break;
                                        case "[Description30]":
                                            cellText = item.Description;
                                            break;
                                        // When case-priced, only the case count ordered is shown.
                                        // Otherwise all eaches are shown, for example 2 cases of
                                        // 12 plus 5 eaches prints 29.
                                        case "[calcTotOrdQty]":
                                            if (casePriced)
                                            {
                                                cellText = item.CaseOrdQty.ToString();
                                            }
                                            else
                                            {
                                                cellText = (item.CaseOrdQty * item.CaseCnt + item.OrdQty).ToString();
                                            }
                                            break;
                                        // Each-unit lines compute weight as eaches times the
                                        // item's standard weight. For example, PickQty 3 plus
                                        // CasePickQty 2 of CaseCnt 6 is 15 units, and at StdWgt
                                        // 0.5 that prints 7.50. Other lines print gross minus
                                        // tare, and returns are negated.
                                        case "[calcNetWgt]":
                                            fieldname = "totalNetWeight";
                                            if (item.UnitType == "E")
                                            {
                                                var stdwItemMaster = await App.ItemRepo.GetItemByItemIdAsync(item.ItemId);
                                                if (transactionType == "R" || returnsStarted)
                                                {
                                                    cellText = string.Format("{0:0.00}", ((item.PickQty + (item.CasePickQty * item.CaseCnt)) * stdwItemMaster[0].StdWgt) * -1);
                                                }
                                                else
                                                {
                                                    cellText = string.Format("{0:0.00}", ((item.PickQty + (item.CasePickQty * item.CaseCnt)) * stdwItemMaster[0].StdWgt));
                                                }
                                            }
                                            else
                                            {
                                                if (transactionType == "R" || returnsStarted)
                                                {
                                                    cellText = string.Format("{0:0.00}", ((item.GrossWgt - item.Tare) * -1));
                                                }
                                                else
                                                {
                                                    cellText = string.Format("{0:0.00}", (item.GrossWgt - item.Tare));
                                                }
                                            }
                                            break;
                                        case "[calcNetPrc]":
                                            // Case pricing applies only to each-unit lines picked
                                            // purely in cases, when the style enables it. The
                                            // price is then per case: CaseCnt 12 at 1.50 with 0.25
                                            // cents off prints 17.75, with the cents off taken
                                            // once per case.
                                            if (item.UnitType == "E" && item.PickQty == 0 && item.CasePickQty > 0 && invoiceStyles[0].casePricing)
                                            {
                                                casePriced = true;

                                                cellText = string.Format("{0:C2}", (item.CaseCnt * item.GrossPrice) - item.CentsOff);
                                            }
                                            else
                                            {
                                                cellText = string.Format("{0:C2}", item.GrossPrice - item.CentsOff);
                                            }

                                            break;
                                        case "[calcPrice]":
                                            if (item.UnitType == "E" && item.PickQty == 0 && item.CasePickQty > 0 && invoiceStyles[0].casePricing)
                                            {
                                                casePriced = true;
                                                cellText = string.Format("{0:C2}", item.CaseCnt * item.GrossPrice);
                                            }
                                            else
                                            {
                                                cellText = string.Format("{0:C2}", item.GrossPrice);
                                            }
                                            break;
                                        case "[CasePickQty]":
                                            // Setting fieldname here is what ties this column to a
                                            // total on the totals line, through the first item's
                                            // totalLabels entry.
                                            fieldname = "totalCaseQty";
                                            cellText = item.CasePickQty.ToString();
                                            break;
                                        case "[PickQty]":
                                            fieldname = "totalPcQty";
                                            cellText = item.PickQty.ToString();
                                            break;
                                        // Total picked eaches: cases times case count plus loose
                                        // pieces. For example, 2 x 6 + 3 prints 15, or -15 on
                                        // returns.
                                        case "[calcTotPickQty]":
                                            fieldname = "totalQty";
                                            if (transactionType == "R" || returnsStarted)
                                            {
                                                cellText = ((item.CasePickQty * item.CaseCnt + item.PickQty) * -1).ToString();
                                            }
                                            else
                                            {
                                                cellText = (item.CasePickQty * item.CaseCnt + item.PickQty).ToString();
                                            }
                                            break;
                                        case "[calcCents]":
                                            // Cents off is shown only when it is above 0, and only
                                            // if the promo flag is "false" or both the promo flag
                                            // and its show-cents flag are "true". Otherwise the
                                            // cell stays blank.
                                            if (((NullSafeToLower(item.PromoPrcFlag) == "true" && NullSafeToLower(item.PromoShowCents) == "true") || NullSafeToLower(item.PromoPrcFlag) == "false") && item.CentsOff > 0)
                                            {
                                                cellText = string.Format("{0:C2}", item.CentsOff);
                                            }
                                            break;
                                        // The unit column reads "CS" for case-priced lines, "EA"
                                        // when the unit type contains "E", and "LB" for everything
                                        // else.
                                        case "[calcPriceUOM]":
                                            if (casePriced)
                                            {
                                                cellText = "CS";
                                            }
                                            else
                                            {
                                                if (item.UnitType.Contains("E"))
                                                {
                                                    cellText = "EA";
                                                }
                                                else
                                                {
                                                    cellText = "LB";
                                                }
                                            }
                                            break;
                                    }

                                    int labelSpaces;

                                    if (colTitle.Map != "[Upc]")
                                    {

                                        // labelSpaces repeats the x position used for the cell
                                        // below. It is recorded only so the totals line can reuse
                                        // it.
                                        if (cols < 1)
                                        {
                                            labelSpaces = 0;
                                        }
                                        else
                                        {
                                            if (colTitle.Map == "[calcTotPickQty]" || colTitle.Map == "[calcNetWgt]")
                                            {
                                                labelSpaces = colSpaces + (colSizes * 14) + 25;

                                            }
                                            else
                                            {
                                                labelSpaces = colSpaces + (colSizes * 14);
                                            }
                                        }

                                        // The first printed cell of each item goes to X 0, and the
                                        // positions of later cells follow the same
                                        // 14-dots-per-character rule as the header. Each cell is
                                        // cut to the column's Truncate length.
                                        if (itemCols < 1)
                                        {
                                            textData += "! U1 X 0 " + Truncate(cellText, colTitle.Truncate) + " ";
                                        }
                                        else
                                        {
                                            if (colTitle.Map == "[calcTotPickQty]" || colTitle.Map == "[calcNetWgt]")
                                            {
                                                textData += "! U1 X " + (colSpaces + (colSizes * 14) + 25) + " " + Truncate(cellText, colTitle.Truncate) + " ";
                                            }
                                            else
                                            {
                                                textData += "! U1 X " + (colSpaces + (colSizes * 14)) + " " + Truncate(cellText, colTitle.Truncate) + " ";
                                            }


                                        }
                                        if (cols < 1)
                                        {
                                            colSpaces = 0;
                                        }
                                        else
                                        {
                                            colSpaces = colSpaces + (colSizes * 14);
                                        }
                                        colSizes = colTitle.Size;

                                        itemCols++;

                                        double.TryParse(cellText, out total);

                                        // Only the first item records column positions for totals.
                                        // Every item has the same column set, so one pass is
                                        // enough.
                                        if (firstItem)
                                        {
                                            totalLabels.Add(new KeyValuePair<string, int>(fieldname, labelSpaces));
                                        }
                                    }
                                }

                                // With the UPC column selected but barcodes off, the chain's item
                                // code is printed as text on its own line. Nothing is printed if
                                // the chain has no code for the item.
                                var upcColumn = selectedColumns.Find(x => x.uniqueFieldName == "[Upc]");
                                if (upcColumn != null)
                                {
                                    if (invoiceStyles[0].showBarcodes == false)
                                    {
                                        var chainItems = await App.ItemRepo.GetChainItemsById(itemCustomer[0].ChainId, item.ItemId);
                                        if (chainItems.Count > 0)
                                        {
                                            string upc = "";
                                            // A code shorter than 12 characters gets the
                                            // GetCheckSum result appended before printing, so an
                                            // 11-digit code becomes a 12-digit UPC-A value. Longer
                                            // codes are used as they are.
                                            if (chainItems[0].ChainItem.Length < 12)
                                            {
                                                string checksum = GetCheckSum(chainItems[0].ChainItem);
                                                upc = chainItems[0].ChainItem += checksum;
                                            }
                                            else
                                            {
                                                upc = chainItems[0].ChainItem;
                                            }

                                            textData += "\r\n" + "! U1 X 0 UPC: " + upc;
                                        }
                                    }

                                }

                                // With barcodes on, a UPC-A barcode is printed through a utilities
                                // block, followed by the code in spaced text. A notice is printed
                                // instead when the chain has no code for the item. This is
                                // independent of whether the UPC column is selected.
                                if (invoiceStyles[0].showBarcodes)
                                {
                                    var chainItems = await App.ItemRepo.GetChainItemsById(itemCustomer[0].ChainId, item.ItemId);
                                    if (chainItems.Count > 0)
                                    {
                                        string upc = "";
                                        if (chainItems[0].ChainItem.Length < 12)
                                        {
                                            string checksum = GetCheckSum(chainItems[0].ChainItem);
                                            upc = chainItems[0].ChainItem += checksum;
                                        }
                                        else
                                        {
                                            upc = chainItems[0].ChainItem;
                                        }
                                        textData += "! U1 X 0 " +
                                            "\r\n! UTILITIES " +
                                            "\r\nLEFT " +
                                            "\r\nBARCODE UPCA 2 1 45 0 20 " + upc +
                                            "\r\nBARCODE-TEXT OFF " +
                                            "\r\nPRINT" +
                                            "\r\n\r\n" +
                                            "\r\n" +
                                            "! U1 X 0 " +
                                            "! U1 SETSP 4 " +
                                            "   " + upc +
                                            " ! U1 SETSP 0 " +
                                            "\r\n";
                                    }
                                    else
                                    {
                                        textData += "\r\n" +
                                        "! U1 X 0 " +
                                        "! U1 SETBOLD 2 " +
                                        "UPC for item not found. " +
                                        "! U1 SETBOLD 0 " +
                                        "\r\n";
                                    }
                                }

                                // Lines before the first return add to the sales sums and lines
                                // after it add to the Ret sums. Each line adds its ext price,
                                // rounded to cents, to exactly one of extPriceTotal or
                                // extPricePrintRet.
                                if (!returnsStarted)
                                {
                                    totalCaseCnt += item.CaseCnt;
                                    totalCaseQty += item.CasePickQty;
                                    totalPcQty += item.PickQty;
                                    totalQty += (item.CasePickQty * item.CaseCnt) + item.PickQty;
                                    if (item.UnitType == "E")
                                    {
                                        var stdw = await App.ItemRepo.GetItemByItemIdAsync(item.ItemId);
                                        netWeightPrint += (item.PickQty + (item.CasePickQty * item.CaseCnt)) * stdw[0].StdWgt;
                                    }
                                    else
                                    {
                                        netWeightPrint += item.GrossWgt - item.Tare;
                                    }
                                    grossPricePrint += item.GrossPrice;
                                    netPricePrint += item.GrossPrice - item.CentsOff;
                                    tarePrint += item.Tare;
                                    centsPrint += item.CentsOff;
                                    yieldPricePrint += item.YieldPrice;
                                    extYieldPrint += item.ExtYield;
                                    extPriceTotal += Math.Round(sll[0].ExtPrice, 2, MidpointRounding.AwayFromZero);
                                    totalOrdqtyPrint += item.OrdQty;
                                }
                                else
                                {
                                    totalCaseQtyRet += item.CasePickQty;
                                    totalPcQtyRet += item.PickQty;
                                    totalQtyRet += (item.CasePickQty * item.CaseCnt) + item.PickQty;
                                    if (item.UnitType == "E")
                                    {
                                        var stdw = await App.ItemRepo.GetItemByItemIdAsync(item.ItemId);
                                        netWeightPrintRet += (item.PickQty + (item.CasePickQty * item.CaseCnt)) * stdw[0].StdWgt;
                                    }
                                    else
                                    {
                                        netWeightPrintRet += item.GrossWgt - item.Tare;
                                    }
                                    extPricePrintRet += Math.Round(sll[0].ExtPrice, 2, MidpointRounding.AwayFromZero);

                                }

                                // The buffer is sent after every 10 items, with a one-second pause
                                // after each write, so a single write never carries more than ten
                                // items. The other items just end with a line break.
                                labelLines++;
                                if (labelLines == 10)
                                {
                                    labelLines = 0;
                                    connection.Write(UTF8Encoding.UTF8.GetBytes(textData));
                                    textData = "";
                                    await Task.Delay(1000);

                                }
                                else
                                {
                                    textData += "\r\n";
                                }
                                firstItem = false;
                            }
                            // Flushes whatever rows remain after the last full group of ten, then
                            // pauses before the totals are built.
                            connection.Write(UTF8Encoding.UTF8.GetBytes(textData));
                            textData = "";
                            await Task.Delay(1000);
                            // Without return lines this prints the "Sales Totals" line. With
                            // return lines, the sales totals were already printed at the switch,
                            // so only "Return Totals" from the Ret sums is printed here. Return
                            // totals have no ordered-quantity entry.
                            if (returnsStarted == false)
                            {
                                textData += "\r\n ! U1 X 70 ! U1 SETSP 3 ! U1 SETBOLD 1 Sales Totals: ! U1 SETSP 0 ! U1 X 270 ";
                                foreach (var label in totalLabels)
                                {
                                    switch (label.Key)
                                    {
                                        case "totalCaseQty":
                                            if (transactionType == "R")
                                            {
                                                textData += "! U1 X " + label.Value + " " + (totalCaseQty * -1);
                                            }
                                            else
                                            {
                                                textData += "! U1 X " + label.Value + " " + totalCaseQty;
                                            }
                                            break;
                                        case "totalPcQty":
                                            if (transactionType == "R")
                                            {
                                                textData += "! U1 X " + label.Value + " " + (totalPcQty * -1);
                                            }
                                            else
                                            {
                                                textData += "! U1 X " + label.Value + " " + totalPcQty;
                                            }
                                            break;
                                        case "totalQty":
                                            if (transactionType == "R")
                                            {
                                                textData += "! U1 X " + label.Value + " " + (totalQty * -1);
                                            }
                                            else
                                            {
                                                textData += "! U1 X " + label.Value + " " + totalQty;
                                            }
                                            break;
                                        case "totalNetWeight":
                                            if (transactionType == "R")
                                            {
                                                textData += "! U1 X " + label.Value + " " + string.Format("-{0:0.00}", netWeightPrint);
                                            }
                                            else
                                            {
                                                textData += "! U1 X " + label.Value + " " + string.Format("{0:0.00}", netWeightPrint);
                                            }
                                            break;
                                        case "totalExtPrice":
                                            if (transactionType == "R")
                                            {
                                                textData += "! U1 X 700 " + string.Format("-{0:C2}", extPriceTotal);
                                            }
                                            else
                                            {
                                                textData += "! U1 X 700 " + string.Format("{0:C2}", extPriceTotal);
                                            }
                                            break;
                                        case "totalOrdQty":
                                            if (transactionType == "R")
                                            {
                                                textData += "! U1 X " + label.Value + " " + (totalOrdqtyPrint * -1);
                                            }
                                            else
                                            {
                                                textData += "! U1 X " + label.Value + " " + totalOrdqtyPrint;
                                            }
                                            break;
                                    }
                                }
                                textData += "\r\n";
                            }
                            else
                            {
                                textData += "\r\n ! U1 X 70 ! U1 SETSP 3 ! U1 SETBOLD 1 Return Totals: ! U1 SETSP 0 ! U1 X 270 ";
                                foreach (var label in totalLabels)
                                {
                                    switch (label.Key)
                                    {
                                        case "totalCaseQty":
                                            textData += "! U1 X " + label.Value + " " + (totalCaseQtyRet * -1);
                                            break;
                                        case "totalPcQty":
                                            textData += "! U1 X " + label.Value + " " + (totalPcQtyRet * -1);
                                            break;
                                        case "totalQty":
                                            textData += "! U1 X " + label.Value + " " + (totalQtyRet * -1);
                                            break;
                                        case "totalNetWeight":
                                            textData += "! U1 X " + label.Value + " " + string.Format("-{0:0.00}", netWeightPrintRet);
                                            break;
                                        case "totalExtPrice":
                                            textData += "! U1 X 700 " + string.Format("-{0:C2}", extPricePrintRet);
                                            break;
                                    }
                                }
                                textData += "\r\n";
                            }
                            //print return totals

                            if (returnsStarted)
                            {
                                // Net sales subtract returns from sales. For example, 250.00 of
                                // sales and 40.00 of returns print 210.00.
                                extPriceTotal -= extPricePrintRet;
                            }

                            if (transactionType == "R")
                            {
                                textData += "\r\n ! U1 X 460 ! U1 SETBOLD 1 Net Sales: ! U1 SETSP 0 ! U1 X 702 " + string.Format("-{0:C2}", extPriceTotal);
                            }
                            else
                            {
                                textData += "\r\n ! U1 X 460 ! U1 SETBOLD 1 Net Sales: ! U1 SETSP 0 ! U1 X 699 " + string.Format("{0:C2}", extPriceTotal);
                            }
                            // The volume discount is the returned weight times a tier rate: 2%
                            // from 50, 4% from 100, 5% from 300, 6% from 750 and 7% from 2500 up.
                            // For example, 120 gives 120 * 0.04 = 4.80, and anything below 50
                            // gives 0.
                            double volume_Discount = 0;
                            if (itemCustomer[0].VolumeDisc == true)
                            {
                                decimal netWeight = await App.ItemRepo.GetVolumeDiscWgt(slshdrId);

                                if (netWeight >= 50 && netWeight < 100)
                                {
                                    volume_Discount = Convert.ToDouble(netWeight * Convert.ToDecimal(.02));
                                }
                                else if (netWeight >= 100 && netWeight < 300)
                                {
                                    volume_Discount = Convert.ToDouble(netWeight * Convert.ToDecimal(.04));
                                }
                                else if (netWeight >= 300 && netWeight < 750)
                                {
                                    volume_Discount = Convert.ToDouble(netWeight * Convert.ToDecimal(.05));
                                }
                                else if (netWeight >= 750 && netWeight < 2500)
                                {
                                    volume_Discount = Convert.ToDouble(netWeight * Convert.ToDecimal(.06));
                                }
                                else if (netWeight >= 2500)
                                {
                                    volume_Discount = Convert.ToDouble(netWeight * Convert.ToDecimal(.07));
                                }
                            }
                            // The customer's percent discount is taken on net sales and the volume
                            // discount is added to it. For example, 5% of 200.00 plus 4.80 gives
                            // 14.80. SetDiscount is called only on the first print, but the
                            // discount line prints every time.
                            if (itemCustomer[0].Discount + volume_Discount > 0)
                            {
                                if (slshdr[0].PrtFlag != "Y")
                                {
                                    await App.ItemRepo.SetDiscount(slshdrId);
                                }
                                discountAmount = extPriceTotal * (itemCustomer[0].Discount / 100) + volume_Discount;
                                textData += "\r\n ! U1 X 460 Discount: ! U1 X 699 " + string.Format("-{0:C2}", discountAmount);
                            }
                            await App.ItemRepo.GetSlsHdrById(slshdrId);
                            // Unlike the order branch, this lookup runs even when surchargeId is
                            // null. A percentage surcharge wins over a fixed amount, and
                            // SetSurcharge is called only on the first print.
                            var surcharges = await App.ItemRepo.GetSurchargeById(itemCustomer[0].surchargeId);
                            if (surcharges.Count > 0)
                            {
                                if (slshdr[0].PrtFlag != "Y")
                                {
                                    await App.ItemRepo.SetSurcharge(slshdrId);
                                }
                                if (surcharges[0].surchargePct > 0)
                                {
                                    surchargeAmt = extPriceTotal * (surcharges[0].surchargePct / 100);
                                    textData += "\r\n ! U1 X 460 " + surcharges[0].surchargeName + "! U1 X 699 " + string.Format("{0:C2}", surchargeAmt);
                                }
                                else if (surcharges[0].surchargeAmt > 0)
                                {
                                    surchargeAmt = surcharges[0].surchargeAmt;
                                    textData += "\r\n ! U1 X 460 " + surcharges[0].surchargeName + "! U1 X 699 " + string.Format("{0:C2}", surchargeAmt);
                                }
                            }
                            // Total due is net sales minus discount plus surcharge. For example,
                            // 200.00 - 14.80 + 6.00 = 191.20, printed with a leading minus for
                            // returns.
                            if (transactionType == "R")
                            {
                                textData += "\r\n ! U1 X 460 Total Amount Due: ! U1 X 702 " + string.Format("-{0:C2}", (extPriceTotal - discountAmount) + surchargeAmt);
                            }
                            else
                            {
                                textData += "\r\n ! U1 X 460 Total Amount Due: ! U1 X 699 " + string.Format("{0:C2}", (extPriceTotal - discountAmount) + surchargeAmt);
                            }
                            List<OpenAR> openArItems = await App.ItemRepo.GetOpenARByCustomer(itemCustomer[0].CustomerId);
                            // The customer's stored previous balance is printed only when the
                            // customer has no open AR rows and PrtBal is set. When open AR rows
                            // exist they are itemised after the footer instead.
                            if (transactionType != "O" && openArItems.Count == 0 && itemCustomer[0].PrtBal)
                            {
                                textData += "\r\n ! U1 X 460 Previous Balance: ! U1 X 699 " + string.Format("{0:C2}", itemCustomer[0].Balance);
                            }

                            // Customer, chain and control comments are each printed cut to 50
                            // characters when the style enables them and they are non-empty.
                            // Otherwise blank lines are added in their place.
                            if (invoiceStyles[0].showCustComments && itemCustomer[0].Comments != "" && itemCustomer[0].Comments != null)
                            {
                                textData += "\r\n";
                                textData += " ! U1 X 0 " + Truncate(itemCustomer[0].Comments, 50) + "\r\n";
                            }
                            else
                            {
                                textData += "\r\n\r\n";
                            }
                            if (invoiceStyles[0].showChainComments && chain[0].Comments != "" && chain[0].Comments != null)
                            {
                                textData += "\r\n";
                                textData += " ! U1 X 0 " + Truncate(chain[0].Comments, 50) + "\r\n";
                            }
                            else
                            {
                                textData += "\r\n\r\n";
                            }
                            if (invoiceStyles[0].showComments && controlData[0].Comments != "" && controlData[0].Comments != null)
                            {
                                textData += "\r\n";
                                textData += " ! U1 X 0 " + Truncate(controlData[0].Comments, 50) + "\r\n\r\n";
                            }
                            else
                            {
                                textData += "\r\n";
                                textData += "\r\n";
                            }
                            totalLabels = null;
                            reasonDescription = null;
                        }


                        // The remaining text of whichever branch ran, plus footer and optional AR
                        // listing, is sent inside this inner try. A failure here is logged with
                        // the transaction and reported to the user, and the method returns false.
                        connection.Open();
                        try
                        {
                            connection.Open();
                            connection.Write(UTF8Encoding.UTF8.GetBytes(textData));
                            string footerData = "";
                            // The signature line appears only on non-order prints whose style has
                            // SigLine 1. Otherwise the footer starts with a blank line, and
                            // ThankYou 1 adds the thank-you text.
                            if (invoiceStyles[0].SigLine == 1 && transactionType != "O")
                            {
                                footerData += "! U1 SETMAG 0 0 ! U1 SETLP 7 0 24 Signature: ________________________________________________________\r\n";
                            }
                            else
                            {
                                footerData = "\r\n";
                            }
                            if (invoiceStyles[0].ThankYou == 1)
                            {
                                footerData += "! U1 SETLP 7 0 24 ! U1 SETMAG 1 1 ! U1 SETBOLD 2                               Thank you ";
                            }
                            // The printer is set to line-print mode again before the footer,
                            // because the ZPL logo commands earlier may have changed it.
                            connection.Write(UTF8Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                            connection.Write(UTF8Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));
                            connection.Write(UTF8Encoding.UTF8.GetBytes(footerData));

                            // Open accounts receivable are listed only on the first pass of an
                            // invoice or return. The duplicate copy runs with printCopy false and
                            // skips this block.
                            if (printCopy && transactionType != "O")
                            {
                                List<OpenAR> OpenARItems = await App.ItemRepo.GetOpenARByCustomer(itemCustomer[0].CustomerId);
                                if (OpenARItems.Count > 0)
                                {
                                    textData = "";
                                    textData += "\r\n ! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 " +
                                        "\r\n! U1 X 275 ! U1 SETSP 1 Open Accounts Receivable " +
                                        "\r\n\r\n! U1 X 0 ! U1 SETSP 0 Transaction/Check No. ! U1 X 300 Type ! U1 X 500 Date ! U1 X 700 Amount \r\n " +
                                        "! U1 SETMAG 0 0 ! U1 SETBOLD 1 ! U1 X 0 ---------------------------------------------------------------------\r\n";

                                    textData += " ! U1 SETMAG 1 1 ! U1 SETBOLD 0 ";
                                    double sumTotal = 0;

                                    foreach (var openAR in OpenARItems)
                                    {
                                        string type = "";
                                        // trxType codes "I", "R", "O" and "P" become readable
                                        // words; any other code prints an empty type.
                                        switch (openAR.trxType)
                                        {
                                            case ("I"):
                                                type = "Invoice";
                                                break;
                                            case ("R"):
                                                type = "Return";
                                                break;
                                            case ("O"):
                                                type = "Order";
                                                break;
                                            case ("P"):
                                                type = "Payment";
                                                break;
                                        }

                                        textData += "! U1 X 0 " + openAR.refNo + " ! U1 X 300 " + type + " ! U1 X 500 " + openAR.trxDate.ToString("MM/dd/yyyy") + " ! U1 X 700 " + string.Format("{0:C2}", openAR.openAmount)
                                            + "\r\n";

                                        // The printed total line is the plain sum of every open
                                        // row's openAmount.
                                        sumTotal = sumTotal + openAR.openAmount;

                                    }
                                    textData += "\r\n\r\n ! U1 X 300 ! U1 SETBOLD 2 Total QB AR / Previous Balance: ! U1 X 700 " + string.Format("{0:C2}", sumTotal);
                                    connection.Write(UTF8Encoding.UTF8.GetBytes(textData));
                                }
                            }
                            // Trailing blank lines advance the paper past the last printed
                            // content.
                            connection.Write(UTF8Encoding.UTF8.GetBytes("    \r\n\r\n\r\n\r\n\r\n\r\n\r\n"));
                            await Backup.DoBackup();
                            // printResult turns true only after all writes and the backup call
                            // finish without throwing.
                            printResult = true;
                            Log.Information("{@Transaction} printed to {Printer}", slshdr, controlData[0].MacAddress);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("There was an {@Error} printing {@Transaction} to {Printer}", ex, slshdr, controlData[0].MacAddress);
                            await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an issue printing.", ErrorOptions.TEXT);
                        }
                        finally
                        {
                            // The connection is closed only if it still reports being connected.
                            if (connection.Connected)
                            {
                                connection.Close();

                            }
                        }
                        connection = null;
                        slshdr = null;
                        itemCustomer = null;
                        chain = null;
                        invoiceStyles = null;
                        itemColumns = null;
                        slsLinItems = null;
                        zplData = null;
                        textData = null;
                    }
                    catch (Exception ex)
                    {
                        // Catches failures before the inner try, such as a missing header,
                        // customer, chain or style row, or a failed connection. The connection is
                        // closed if it was created, and printResult stays false.
                        connection?.Close();
                        Log.Error("There was an {@Error} printing to {Printer}", ex, controlData[0].MacAddress);
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an issue printing.", ErrorOptions.TEXT);
                    }
                }
            }
            else
            {
                // Reached when there are no control rows at all.
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "Please set your Truck Code in Settings before printing.", ErrorOptions.TEXT);
            }

            page.Content.IsEnabled = true;

            // Post-print bookkeeping happens only after a successful print. Invoices and returns
            // on their first pass ask for confirmation, while orders and second copies just set
            // the print flag.
            if (printResult)
            {
                if ((transactionType == "I" || transactionType == "R") && printCopy)
                {
                    string message = "";
                    if (printBackupCopy)
                    {
                        message = "✔\n\nTransaction print OK?\n\nSecond copy will print next...";
                    }
                    else
                    {
                        message = "✔\n\nTransaction print OK?";
                    }

                    // A true answer accepts the print. A false answer starts a full reprint
                    // through a recursive call, which prompts again.
                    if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Attention", message, 2))
                    {
                        // For Dex customers this block is skipped and the Dex block further down
                        // does the same updates.
                        if (!dex)
                        {
                            List<SlsHdrDisplay> slshdr = await App.ItemRepo.GetSlsHdrByIdAsync(slshdrId);
                            List<SlsLin> slsLinItems = await App.ItemRepo.GetSlsLinAsync(slshdrId);
                            // Inventory and customer balance move only on the first accepted print
                            // of a transaction, so confirming a reprint does not count the same
                            // goods or money twice. Each line's quantity is cases times case count
                            // plus pieces, and its weight is gross minus tare.
                            if (slshdr[0].PrtFlag != "Y")
                            {
                                foreach (var sli in slsLinItems)
                                {
                                    var truckItem = await App.ItemRepo.GetTruckItemData(sli.ItemId);
                                    var lineQty = sli.CasePickQty * sli.CaseCnt + sli.PickQty;
                                    double lineNetWeight = sli.GrossWgt - sli.Tare;
                                    await UpdateInventory(controlData, truckItem, sli.ItemId, sli.ItemCode, lineQty, lineNetWeight, false);
                                }
                                await App.ItemRepo.UpdateCustomerBalance(extPriceTotal - discountAmount + surchargeAmt.Value, slshdr[0].CustomerId, slshdr[0].Type, false);
                            }

                            // The transaction is flagged as printed, and a "RefreshTransactions"
                            // message is sent only when the update touched at least one row. The
                            // balance is then stored as ext total minus discount plus surcharge.
                            var statusUpdate = await App.ItemRepo.SetTransactionPrtFlag("Y", slshdrId, transactionType);
                            if (statusUpdate > 0)
                            {
                                MessagingCenter.Send((object)Application.Current, "RefreshTransactions", "");
                            }
                            await App.ItemRepo.UpdateTrxBalance(slshdrId, (extPriceTotal - discountAmount) + surchargeAmt.Value);
                            slshdr = null;
                        }
                    }
                    else
                    {
                        await PrintTransaction(page, slshdrId, transactionType);
                    }

                }
                else
                {
                    var statusUpdate = await App.ItemRepo.SetTransactionPrtFlag("Y", slshdrId, transactionType);
                    if (statusUpdate > 0)
                    {
                        MessagingCenter.Send((object)Application.Current, "RefreshTransactions", "");
                    }
                }
            }
            // Prints the duplicate copy after a two-second pause. printCopy is cleared first, so
            // the recursive call skips the open AR list, the confirmation prompt and a further
            // copy. It stays cleared after this method returns.
            if (printResult && printBackupCopy && printCopy)
            {
                printCopy = false;
                await Task.Delay(2000);
                await PrintTransaction(page, slshdrId, transactionType);
            }
            // Dex customers are asked whether to Dex the invoice. Whatever the answer, the
            // inventory, balance and print-flag updates then run with the same first-print guard
            // as the confirm path.
            if (dex && printResult)
            {
                string message = "✔\n\nDex Invoice?";

                if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Attention", message, 2))
                {
                    Dex(slshdrId);

                }
                List<SlsHdrDisplay> slshdr = await App.ItemRepo.GetSlsHdrByIdAsync(slshdrId);
                List<SlsLin> slsLinItems = await App.ItemRepo.GetSlsLinAsync(slshdrId);
                if (slshdr[0].PrtFlag != "Y")
                {
                    foreach (var sli in slsLinItems)
                    {
                        var truckItem = await App.ItemRepo.GetTruckItemData(sli.ItemId);
                        var lineQty = sli.CasePickQty * sli.CaseCnt + sli.PickQty;
                        double lineNetWeight = sli.GrossWgt - sli.Tare;
                        await UpdateInventory(controlData, truckItem, sli.ItemId, sli.ItemCode, lineQty, lineNetWeight, false);
                    }
                    await App.ItemRepo.UpdateCustomerBalance(extPriceTotal - discountAmount + surchargeAmt.Value, slshdr[0].CustomerId, slshdr[0].Type, false);
                }

                var statusUpdate = await App.ItemRepo.SetTransactionPrtFlag("Y", slshdrId, transactionType);
                if (statusUpdate > 0)
                {
                    MessagingCenter.Send((object)Application.Current, "RefreshTransactions", "");
                }
                await App.ItemRepo.UpdateTrxBalance(slshdrId, (extPriceTotal - discountAmount) + surchargeAmt.Value);
                slshdr = null;
            }

            // Restores the navigation bar and re-enables the page on every path that reaches here,
            // including the error paths.
            Shell.SetNavBarIsVisible(page, true);
            page.Content.IsEnabled = true;

            return printResult;
        }
    }
}
