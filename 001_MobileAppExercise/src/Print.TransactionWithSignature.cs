/*
 * Prints a sales transaction (an order, an invoice or a return) to a Bluetooth Zebra printer and
 * then records that it was printed. One long async method loads control, header, customer, chain,
 * invoice-style, column and line data through App.ItemRepo. It builds the page as CPCL line-print
 * strings, writes them to the connection in chunks, and works out totals, discounts and surcharges
 * along the way. An optional ZPL logo is sent first, and for non-orders a ZPL signature image is
 * sent last. After a successful print it may ask for confirmation, update inventory and balances,
 * set the print flag, and call itself again for a reprint or a second copy, sharing the static
 * Print.printCopy flag across those calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Serilog;
using Xamarin.Forms;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Graphics.Shared;
using Zebra.Sdk.Printer;

namespace MobileAppExercise
{
    public static partial class Print
    {
        /// <summary>
        /// Returns true only when every write in the final print block and the backup finish
        /// without an exception. transactionType is compared against "O" (order), "I" (invoice) and
        /// "R" (return); any other value takes the invoice-style path with the title INVOICE. The
        /// signature image at sigPath is printed only for non-orders. The method may call itself
        /// with the same arguments for a reprint or a second copy, so anything it changes, such as
        /// Print.printCopy or the print flag, affects the nested call.
        /// </summary>
        public async static Task<bool> PrintTransactionWithSignature(ContentPage page, int slshdrId, string transactionType, string sigPath)
        {
            // These three flags outlive the printer connection. They decide what happens after
            // printing: whether to confirm, whether to run the DEX prompt, and whether a second
            // copy follows.
            Boolean printed = false;
            Boolean printSecondCopy = false;
            Boolean dexItem = false;

            // The navigation bar and page content are disabled for the whole run and re-enabled at
            // the end of the method, including after the nested reprint or second-copy calls have
            // returned.
            Shell.SetNavBarIsVisible(page, false);
            page.Content.IsEnabled = false;

            var controlData = new List<Models.Control>();

            // Only the first control row is ever read. It supplies the printer MAC address, the
            // logo, the company header fields, the truck code, system comments and the logo
            // switch.
            controlData = await App.ItemRepo.GetControlData();

            var fieldClass = new Models.ColumnField();

            // fieldList maps a style column's uniqueFieldName (through Map) to the Title, Size and
            // Truncate values that drive the column layout of the line table below.
            var fieldList = fieldClass.FieldList();

            // The signature image is loaded before any connection is made, so a bad path fails
            // here, outside the try blocks.
            var signature = Zebra.Sdk.Graphics.Shared.ZebraImageFactory.Current.GetImage(sigPath);

            // subTot, dscnt and surchargeAmt live at method scope because the post-print customer
            // and transaction balance updates at the end reuse the amounts computed while the page
            // was built.
            Double subTot, dscnt;
            Double? surchargeAmt;

            subTot = dscnt = 0;

            surchargeAmt = 0;

            // With no control rows at all, nothing is printed and the truck-code message at the
            // bottom is shown instead.
            if (controlData.Count > 0)
            {
                // A null or empty MAC address means no printer is set, so only the alert is shown
                // and printed stays false.
                if (controlData[0].MacAddress == null || controlData[0].MacAddress == "")
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "You are not connected to a printer.\n\nConnect to a printer by navigating to Settings --> Connect Printer, and try again.", ErrorOptions.TEXT);
                }
                else
                {
                    // connection is declared outside the try so the outer catch can close it. It
                    // stays null if getting the Bluetooth connection throws, which is why that
                    // catch uses ?.Close().
                    Zebra.Sdk.Comm.Connection connection = null;
                    try
                    {
                        connection = DependencyService.Get<IConnectionManager>().GetBluetoothConnection(controlData[0].MacAddress);

                        // The connection is closed here and only opened after all repository
                        // lookups are done, further down.
                        connection.Close();

                        // Each lookup takes row [0] of the previous one: header, then customer by
                        // CustomerId, then chain by ChainId, then style and columns by the chain's
                        // InvoiceStyle. An empty result at any step throws, and the outer catch
                        // turns that into the generic printing error alert.
                        var slsHdr = new List<Models.SlsHdrDisplay>();
                        slsHdr = await App.ItemRepo.GetSlsHdrByIdAsync(slshdrId);

                        var customer = new List<Models.Customers>();
                        customer = await App.ItemRepo.GetItemCustomerByIdAsync(slsHdr[0].CustomerId);

                        var chain = new List<Models.Chains>();
                        chain = await App.ItemRepo.GetChainByChainId(customer[0].ChainId);

                        var invoiceStyles = new List<Models.InvoiceStyles>();
                        invoiceStyles = await App.ItemRepo.GetInvoiceStylesById(chain[0].InvoiceStyle);

                        var columnData = new List<Models.Columns>();
                        columnData = await App.ItemRepo.GetColumns(chain[0].InvoiceStyle);
                        // Columns are printed left to right in fieldSequence order. Both the
                        // header row and every item row walk this same list, which keeps headers
                        // and values aligned.
                        var orderedColumns = columnData.OrderBy(o => o.fieldSequence).ToList();

                        if (customer[0].Dex) { dexItem = true; }

                        var slsLinData = new List<Models.SlsLin>();
                        // Zero-quantity lines are suppressed only for invoices on chains that ask
                        // for it. Orders and returns always load every line.
                        if (chain[0].SuppressZeros && transactionType == "I")
                        {
                            slsLinData = await App.ItemRepo.GetSlsLinSuppressZerosAsync(slshdrId);
                        }
                        else
                        {
                            slsLinData = await App.ItemRepo.GetSlsLinAsync(slshdrId);
                        }

                        // PrtInvoice2x is a string flag compared case-insensitively with "true".
                        // Orders never get a second copy.
                        if (NullSafeToLower(customer[0].PrtInvoice2x) == "true" && transactionType != "O")
                        {
                            printSecondCopy = true;
                        }

                        // The stored logo ZPL is closed with ^XZ so it forms one complete ZPL
                        // format.
                        String zpl = controlData[0].logoZPL + "^XZ";

                        String invoice = "";

                        connection.Open();

                        // With the logo enabled, the printer is switched to ZPL on continuous
                        // media with a label length of 280 dots, and the logo format is sent. The
                        // line-print commands that follow switch it back for the text.
                        if (controlData[0].PrintLogo)
                        {
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"zpl\"\r\n"));
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"zpl\"\r\n"));
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"epl.media_type\" \"continuous\"\r\n"));
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"ezpl.media_type\" \"continuous\"\r\n"));
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"zpl.label_length\" \"280\"\r\n"));
                            connection.Write(Encoding.UTF8.GetBytes(zpl));
                        }

                        // Everything up to the signature is CPCL line-print text. "! U1 X n" sets
                        // the horizontal position of the next text, and SETLP, SETMAG, SETBOLD and
                        // SETSP change the font, size, bold and spacing.
                        connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                        connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));

                        // Orders print a simple pick sheet. Invoices and returns, in the else
                        // branch, print the full style-driven invoice.
                        if (transactionType == "O")
                        {
                            // The date uses the custom format MM/dd/yyyy under the current
                            // culture, so "/" becomes that culture's date separator. The time uses
                            // the invariant culture, giving a value such as 03:07:09:PM.
                            invoice = invoice +
                            "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 " + DateTime.Now.ToString("MM/dd/yyyy") +
                            "! U1 X 350 ORDER ! U1 X 650 " + DateTime.Now.ToString("hh:mm:ss:tt", CultureInfo.InvariantCulture) + "\r\n";

                            // When this control-data check is true, an extra tagline line prints
                            // under the company name. Otherwise the address follows directly.
                            if (IsBoarsHeadPurveyor(controlData))
                            {
                                invoice = invoice + "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + controlData[0].Name +
                                "\r\n! U1 SETLP 7 0 20 ! U1 SETSP 0 " + "An Authorized Local Purveyor of the Boar's Head Brand Products" + "\r\n" + controlData[0].Address + "\r\n" + controlData[0].City + "," + controlData[0].State + " " +
                                controlData[0].Zip + "\r\nPhone: " + controlData[0].Phone + "\r\n";
                            }
                            else
                            {
                                invoice = invoice + "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + controlData[0].Name +
                                "\r\n! U1 SETLP 7 0 20 ! U1 SETSP 0 " + controlData[0].Address + "\r\n" + controlData[0].City + "," + controlData[0].State + " " +
                                controlData[0].Zip + "\r\nPhone: " + controlData[0].Phone + "\r\n";
                            }

                            // A four-column summary row: reference number, ship date, customer
                            // code and customer name.
                            invoice = invoice +
                                "! U1 SETSP 0 ! U1 SETLP 7 0 14 ! U1 SETMAG 0 0 ! U1 X 0 Order ! U1 X 120 Date ! U1 X 270 Customer ! U1 X 400 Name\r\n" +
                                "! U1 X 0 ---------------------------------------------------------------------\r\n" +
                                "! U1 SETBOLD 0 ! U1 X 0 " + slsHdr[0].RefNo + " ! U1 X 120 " + slsHdr[0].ShipDate + " ! U1 X 270 " + customer[0].CustomerCode + "  ! U1 X 400 " + customer[0].Name +
                                "\r\n\r\n\r\n";

                            invoice +=
                                "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 \r\n" +
                                "! U1 SETBOLD 2 Item ! U1 X 100 Description ! U1 X 450 Case ! U1 X 550 Each \r\n " +
                                "! U1 SETMAG 0 0 ! U1 SETBOLD 1 ! U1 X 0 ---------------------------------------------------------------------\r\n";

                            // cases and pieces are running totals for the order's Total Qty line.
                            int cases = 0, pieces = 0;
                            invoice += "! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 SETBOLD 0 ";
                            foreach (var lin in slsLinData)
                            {
                                // Ordered quantity is normalised into whole cases plus leftover
                                // eaches. For example, CaseOrdQty 2, CaseCnt 12 and OrdQty 15 give
                                // 39 units, printed as 3 cases and 3 eaches. A CaseCnt of 0 prints
                                // 0 and 0, which avoids dividing by zero.
                                int totalQty = lin.CaseOrdQty * lin.CaseCnt + lin.OrdQty;

                                int totalCase = 0;
                                int totalPc = 0;
                                if (lin.CaseCnt > 0)
                                {
                                    totalCase = totalQty / lin.CaseCnt;
                                    totalPc = totalQty % lin.CaseCnt;
                                }
                                // Each row ends with a run of underscores at X 650.
                                invoice += "! U1 X 0 " + Truncate(lin.ItemCode, 10) + " ! U1 X 100 " + Truncate(lin.Description, 28) + " ! U1 X 450 " + Truncate(totalCase.ToString(), 10) + " ! U1 X 550 " + Truncate(totalPc.ToString(), 10) + " ! U1 X 650 " + Truncate("_____________", 15) + "\r\n";
                                cases += totalCase;
                                pieces += totalPc;

                                // For orders, subTot is the plain sum of line ExtPrice values,
                                // unrounded. Invoices instead sum rounded line prices.
                                subTot += lin.ExtPrice;
                            }

                            invoice += "\r\n\r\n " + "! U1 X 100 ! U1 SETSP 5 ! U1 SETBOLD 1 Total Qty: ! U1 SETSP 0 ! U1 X 450 " + Truncate(cases.ToString(), 10) + " ! U1 X 550 " + Truncate(pieces.ToString(), 10)
                                + "\r\n\r\n\r\n";

                            // Discount, surcharge and the transaction balance are applied only
                            // while the header's PrtFlag is not "Y", so reprinting an order does
                            // not repeat them.
                            if (slsHdr[0].PrtFlag != "Y")
                            {
                                if (customer[0].Discount > 0)
                                {
                                    // The customer Discount is a percentage of subTot. For
                                    // example, a 5 discount on 200.00 gives 10.00.
                                    dscnt = subTot * (customer[0].Discount / 100);

                                    await App.ItemRepo.SetDiscount(slshdrId);
                                }

                                if (customer[0].surchargeId.HasValue)
                                {
                                    var slsHdrData = await App.ItemRepo.GetSlsHdrById(slshdrId);

                                    var orderSurcharge = await App.ItemRepo.GetSurchargeById(customer[0].surchargeId);

                                    if (orderSurcharge.Count > 0)
                                    {
                                        // A percentage surcharge takes precedence over a flat
                                        // amount. With 3 percent on 200.00, surchargeAmt becomes
                                        // 6.00. If neither value is positive, surchargeAmt stays
                                        // 0.
                                        if (orderSurcharge[0].surchargePct > 0)
                                        {
                                            surchargeAmt = subTot * (orderSurcharge[0].surchargePct / 100);
                                        }
                                        else if (orderSurcharge[0].surchargeAmt > 0)
                                        {
                                            surchargeAmt = orderSurcharge[0].surchargeAmt;
                                        }

                                        await App.ItemRepo.SetSurcharge(slshdrId);
                                    }

                                    slsHdrData = null;
                                }

                                // The stored balance is subtotal minus discount plus surcharge,
                                // for example 200.00 - 10.00 + 6.00 = 196.00.
                                await App.ItemRepo.UpdateTrxBalance(slshdrId, subTot - dscnt + surchargeAmt.Value);
                            }
                        }
                        else
                        {
                            // Invoices and returns first have the header recalculated in the
                            // repository. The fresh TrxBalance is then stored rounded to two
                            // places away from zero, so 10.125 becomes 10.13 rather than the
                            // banker's 10.12.
                            await App.ItemRepo.SlsHdrRecalc(slshdrId);

                            var recalcHdr = await App.ItemRepo.GetSlsHdrById(slshdrId);

                            await App.ItemRepo.UpdateTrxBalance(slshdrId, Math.Round(recalcHdr[0].TrxBalance, 2, MidpointRounding.AwayFromZero));

                            string title = "INVOICE";

                            if (transactionType == "R")
                            {
                                title = "RETURN";
                            }

                            // A header already flagged as printed gets a DUPLICATE line, and its
                            // time moves to X 700.
                            if (slsHdr[0].PrtFlag == "Y")
                            {
                                invoice = invoice +
                                "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 DUPLICATE\r\n" + DateTime.Now.ToString("MM/dd/yyyy") +
                                "! U1 X 350 " + title + "! U1 X 700 " + DateTime.Now.ToString("hh:mm:ss:tt", CultureInfo.InvariantCulture) + "\r\n";
                            }
                            else
                            {
                                invoice = invoice +
                                "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 " + DateTime.Now.ToString("MM/dd/yyyy") +
                                "! U1 X 350 " + title + "! U1 X 650 " + DateTime.Now.ToString("hh:mm:ss:tt", CultureInfo.InvariantCulture) + "\r\n";
                            }

                            // The same check as on the order path decides whether the tagline line
                            // follows the company name. The address block below is shared by both
                            // branches.
                            if (IsBoarsHeadPurveyor(controlData))
                            {
                                invoice = invoice + "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + controlData[0].Name +
                                "\r\n! U1 SETLP 7 0 20 ! U1 SETSP 0 An Authorized Local Purveyor of the Boar's Head Brand Products\r\n";
                            }
                            else
                            {
                                invoice = invoice + "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + controlData[0].Name +
                                "\r\n! U1 SETLP 7 0 20 ! U1 SETSP 0 ";
                            }

                            invoice = invoice + controlData[0].Address + "\r\n" + controlData[0].City + "," + controlData[0].State + " " +
                                controlData[0].Zip + "\r\nPhone: " + controlData[0].Phone + "\r\n";

                            // Ship To and Bill To both print the customer's own name, address,
                            // city, state, zip and Phone1, with the control truck code in the
                            // Route column.
                            invoice +=
                                "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Ship To ! U1 X 350 Route ! U1 X 480 Bill To\r\n" +
                                "! U1 X 0 ---------------------------------------------------------------------\r\n";

                            invoice = invoice +
                                "! U1 SETBOLD 0 ! U1 X 0 " + customer[0].Name + " ! U1 X 350 " + controlData[0].TruckCode + " ! U1 X 480 " + customer[0].Name +
                                "\r\n ! U1 X 0 " + customer[0].Address + " ! U1 X 480 " + customer[0].Address +
                                "\r\n ! U1 X 0 " + customer[0].City + ", " + customer[0].State + " " + customer[0].Zip + " ! U1 X 480 " + customer[0].City + ", " + customer[0].State + " " + customer[0].Zip +
                                "\r\n ! U1 X 0 " + customer[0].Phone1 + " ! U1 X 480 " + customer[0].Phone1 + "\r\n\r\n";

                            invoice +=
                                "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Invoice No. ! U1 X 150 Ship Date ! U1 X 290 Terms ! U1 X 430 Department ! U1 X 580 PO ! U1 X 650 Vendor\r\n" +
                                "! U1 X 0 ---------------------------------------------------------------------\r\n";

                            // The reference number and ship date always print. Terms and
                            // department are added only when their lookups find a row, so those
                            // slots can be blank.
                            invoice = invoice + "! U1 SETBOLD 0 ! U1 X 0 " + slsHdr[0].RefNo;

                            invoice = invoice + "! U1 X 150 " + slsHdr[0].ShipDate;

                            var terms = await App.ItemRepo.GetTermsById(customer[0].TermsId);

                            if (terms.Count > 0)
                            {
                                invoice = invoice + " ! U1 X 300 " + Truncate(terms[0].Code, 11);
                            }

                            // The department is looked up only when the customer has a DeptId, and
                            // only its Name is printed.
                            if (customer[0].DeptId != null)
                            {
                                var dept = await App.ItemRepo.GetDeptById(customer[0].DeptId);

                                if (dept.Count > 0)
                                {
                                    invoice = invoice + " ! U1 X 430 " + dept[0].Name;
                                }
                            }

                            // PO and Vendor print even when empty, and the header row ends here.
                            invoice = invoice + " ! U1 X 580 " + slsHdr[0].PO;

                            invoice = invoice + " ! U1 X 650 " + customer[0].Vendor + " \r\n";

                            // The header block is written to the printer and the buffer is emptied
                            // before the one-second pause, so nothing already sent is written
                            // again.
                            connection.Write(Encoding.UTF8.GetBytes(invoice));
                            invoice = "";
                            await Task.Delay(1000);

                            invoice += "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 \r\n";

                            // These variables hold the column layout. charPostn is the left edge
                            // reached so far, and charSpace is the previous column's Size. Each
                            // new column starts at charPostn + charSpace * 14, with an extra 25
                            // for the two quantity/weight columns. For example, Sizes 10 then 30
                            // then [calcTotPickQty] give X 0, then 140, then 140 + 420 + 25 = 585.
                            // The +25 is never added into charPostn.
                            int column = 0, charLoc = 0, charSpace = 0, charPostn = 0;

                            foreach (var col in orderedColumns)
                            {
                                // Style columns with no fieldList entry are skipped. [Upc] never
                                // gets a header column because the UPC prints on its own line
                                // under the item.
                                var column2 = fieldList.FirstOrDefault(arg => arg.Map == col.uniqueFieldName);

                                if (column2 != null)
                                {
                                    var webColumn = await App.ItemRepo.GetColumnsByName(col.invoiceStyleId, column2.Map);

                                    var fieldLabel = webColumn[0].fieldLabel;

                                    if (column2.Map != "[Upc]")
                                    {
                                        // The first printed column is placed at X 0. Later ones
                                        // use the running position, and only [calcTotPickQty] and
                                        // [calcNetWgt] get the 25-dot shift.
                                        if (column < 1)
                                        {
                                            invoice += "! U1 X 0 " + column2.Title + " ";
                                        }
                                        else if (column2.Map == "[calcTotPickQty]" || column2.Map == "[calcNetWgt]")
                                        {
                                            invoice += "! U1 X " + (charPostn + (charSpace * 14) + 25) + " " + column2.Title + " ";
                                        }
                                        else
                                        {
                                            invoice += "! U1 X " + (charPostn + (charSpace * 14)) + " " + column2.Title + " ";
                                        }

                                        // charPostn moves past the previous column before this
                                        // column's Size becomes the new charSpace. The order of
                                        // these two steps produces the offsets in the example
                                        // above.
                                        if (column < 1)
                                        {
                                            charPostn = 0;
                                        }
                                        else
                                        {
                                            charPostn = charPostn + (charSpace * 14);
                                        }

                                        charSpace = column2.Size;
                                        // column keeps the count of header columns printed and is
                                        // not reset before the item loop, where it only decides
                                        // whether the first-column special case applies.
                                        column++;
                                    }
                                }

                                column2 = null;
                            }

                            // After the dashed rule, the font returns to magnified, non-bold text
                            // for the item rows.
                            invoice += "! U1 SETMAG 0 0 ! U1 SETBOLD 1 \r\n" +
                                "! U1 X 0 ---------------------------------------------------------------------\r\n" +
                                "! U1 SETMAG 1 1 ! U1 SETBOLD 0 ";

                            // Sales and return lines are kept in separate accumulators, so sales
                            // totals and return totals print independently and Net Sales can
                            // subtract the returns.
                            double cases = 0, pieces = 0, caseCntTotal = 0, qtyTotal = 0, netWeightTotal = 0, grossPriceTotal = 0, cntOff = 0, tare = 0, netPriceTotal = 0, yldPrc = 0, extYld = 0, ordQtyTotal = 0;
                            double retCases = 0, retPieces = 0, retQty = 0, retWgt = 0, retExt = 0;

                            // totals holds one pair per printed column: the total name (empty for
                            // columns without a total) and the X position recorded on the first
                            // item row. The totals lines reuse these positions.
                            var totals = new List<KeyValuePair<string, int>>();

                            int rowCount = 0;

                            bool first = true, returnHdr = false;

                            string reasonDescription = "";

                            foreach (var lin in slsLinData)
                            {
                                // The first line with LineType 1 marks the switch from sales to
                                // returns. The sales totals print once at that point, before the
                                // first return row. returnHdr then stays true, so every later line
                                // counts toward the return totals whatever its LineType.
                                if (lin.LineType == 1 && !returnHdr)
                                {
                                    returnHdr = true;

                                    // The rows built so far are flushed before the totals text,
                                    // keeping the sales section ahead of its totals.
                                    connection.Write(Encoding.UTF8.GetBytes(invoice));
                                    invoice = "";

                                    await Task.Delay(1000);

                                    invoice += "\r\n ! U1 X 70 ! U1 SETSP 3 ! U1 SETBOLD 1 Sales Totals: ! U1 SETSP 0 ! U1 X 270 ";
                                    foreach (var total in totals)
                                    {
                                        // Only names that some column set produce output. Empty
                                        // names from columns without a total fall through the
                                        // switch. For a return transaction, each quantity is
                                        // negated and money and weight get a leading minus.
                                        switch (total.Key)
                                        {
                                            case "totalCaseQty":
                                                if (transactionType == "R")
                                                {
                                                    invoice += "! U1 X " + total.Value + " " + (cases * -1).ToString();
                                                }
                                                else
                                                {
                                                    invoice += "! U1 X " + total.Value + " " + cases.ToString();
                                                }
                                                break;
                                            case "totalPcQty":
                                                if (transactionType == "R")
                                                {
                                                    invoice += "! U1 X " + total.Value + " " + (pieces * -1).ToString();
                                                }
                                                else
                                                {
                                                    invoice += "! U1 X " + total.Value + " " + pieces.ToString();
                                                }
                                                break;
                                            case "totalQty":
                                                if (transactionType == "R")
                                                {
                                                    invoice += "! U1 X " + total.Value + " " + (qtyTotal * -1).ToString();
                                                }
                                                else
                                                {
                                                    invoice += "! U1 X " + total.Value + " " + qtyTotal.ToString();
                                                }
                                                break;
                                            case "totalNetWeight":
                                                if (transactionType == "R")
                                                {
                                                    invoice += "! U1 X " + total.Value + " " + string.Format("-{0:0.00}", netWeightTotal);
                                                }
                                                else
                                                {
                                                    invoice += "! U1 X " + total.Value + " " + string.Format("{0:0.00}", netWeightTotal);
                                                }
                                                break;
                                            // Extended price totals always print at X 700,
                                            // ignoring the position recorded for that column.
                                            case "totalExtPrice":
                                                if (transactionType == "R")
                                                {
                                                    invoice += "! U1 X 700 " + string.Format("-{0:C2}", subTot);
                                                }
                                                else
                                                {
                                                    invoice += "! U1 X 700 " + string.Format("{0:C2}", subTot);
                                                }
                                                break;
                                            case "totalOrdQty":
                                                if (transactionType == "R")
                                                {
                                                    invoice += "! U1 X " + total.Value + " " + (ordQtyTotal * -1).ToString();
                                                }
                                                else
                                                {
                                                    invoice += "! U1 X " + total.Value + " " + ordQtyTotal.ToString();
                                                }
                                                break;
                                        }
                                    }
                                    invoice += "\r\n\r\n";
                                }

                                // Layout state is reset per row so that each row repeats the
                                // header's positions. The sums below are carried across rows.
                                int colCount = 0;
                                charSpace = 0;
                                charPostn = 0;
                                string totalColName = "";

                                // Each line is recalculated in the repository by unit type ("E"
                                // lines use their own recalc) and then re-read. Its stored
                                // ExtPrice is replaced with the two-place, away-from-zero rounded
                                // value before it is printed.
                                if (lin.UnitType == "E")
                                {
                                    await App.ItemRepo.SlsLinRecalcE(lin.SlsLinId);
                                }
                                else
                                {
                                    await App.ItemRepo.SlsLinRecalc(lin.SlsLinId);
                                }

                                var linData = await App.ItemRepo.GetSlsLinBySlsLinIdAsync(lin.SlsLinId);

                                await App.ItemRepo.UpdateSlsLinExtPrice(lin.SlsLinId, Math.Round(linData[0].ExtPrice, 2, MidpointRounding.AwayFromZero));

                                // Return rows are grouped under "RETURNS - reason" headings. A
                                // heading prints whenever the reason differs from the previous
                                // line's, so reasons A, A, B, A produce headings A, B, A.
                                if (transactionType == "R")
                                {
                                    var reason = await App.ItemRepo.GetReasonByReasonId(lin.ReasonId);

                                    if (reason.Count > 0)
                                    {
                                        if (reasonDescription == "")
                                        {
                                            invoice += "! U1 X 0 RETURNS - " + reason[0].Description + "\r\n";
                                            reasonDescription = reason[0].Description;
                                        }
                                        else if (reasonDescription != reason[0].Description)
                                        {
                                            invoice += "! U1 X 0 RETURNS - " + reason[0].Description + "\r\n";
                                            reasonDescription = reason[0].Description;
                                        }
                                    }
                                }

                                // caseOnly is set by the price columns and read by the quantity
                                // and unit columns. It only affects a quantity or unit column
                                // placed after a price column in fieldSequence, because it is set
                                // during this same left-to-right walk.
                                bool caseOnly = false;

                                foreach (var col in orderedColumns)
                                {
                                    totalColName = "";

                                    var column2 = fieldList.FirstOrDefault(arg => arg.Map == col.uniqueFieldName);
                                    if (column2 == null)
                                    {
                                        continue;
                                    }

                                    string dataToPrint = "";

                                    // Map values not listed here print as empty text but still
                                    // take up their column position.
                                    switch (column2.Map)
                                    {
                                        #region CS/EA/LB
                                        case "[ItemCode]":
                                            dataToPrint = lin.ItemCode;
                                            break;
                                        // The price column prints the recalculated, rounded
                                        // ExtPrice in the current culture's currency format.
                                        // Returns add a leading minus.
                                        case "[ExtPrice]":
                                            totalColName = "totalExtPrice";
                                            if (transactionType == "R")
                                            {
                                                dataToPrint = string.Format("-{0:C2}", Math.Round(linData[0].ExtPrice, 2, MidpointRounding.AwayFromZero));
                                            }
                                            else
                                            {
                                                dataToPrint = string.Format("{0:C2}", Math.Round(linData[0].ExtPrice, 2, MidpointRounding.AwayFromZero));
                                            }
                                            break;
                                        case "[Description20]":
                                            dataToPrint = lin.Description;
                                            break;
                                        case "[Description30]":
                                            dataToPrint = lin.Description;
                                            break;
                                        // In case-only mode the case count is shown. Otherwise the
                                        // total units are shown, for example CaseOrdQty 2 ×
                                        // CaseCnt 12 + OrdQty 5 = 29.
                                        case "[calcTotOrdQty]":
                                            if (caseOnly)
                                            {
                                                dataToPrint = lin.CaseOrdQty.ToString();
                                            }
                                            else
                                            {
                                                dataToPrint = (lin.CaseOrdQty * lin.CaseCnt + lin.OrdQty).ToString();
                                            }
                                            break;
                                        // Each-unit lines use picked units times the item's
                                        // StdWgt, for example (3 + 2 × 6) × 1.5 = 22.50. Weighed
                                        // lines use GrossWgt minus Tare. The value is negated for
                                        // return transactions and for return lines on an invoice.
                                        case "[calcNetWgt]":
                                            totalColName = "totalNetWeight";

                                            if (lin.UnitType == "E")
                                            {
                                                var itemOd = await App.ItemRepo.GetItemByItemIdAsync(lin.ItemId);

                                                if (transactionType == "R" || returnHdr)
                                                {
                                                    dataToPrint = string.Format("{0:0.00}", (lin.PickQty + lin.CasePickQty * lin.CaseCnt) * itemOd[0].StdWgt * -1);
                                                }
                                                else
                                                {
                                                    dataToPrint = string.Format("{0:0.00}", (lin.PickQty + lin.CasePickQty * lin.CaseCnt) * itemOd[0].StdWgt);
                                                }
                                            }
                                            else
                                            {
                                                if (transactionType == "R" || returnHdr)
                                                {
                                                    dataToPrint = string.Format("{0:0.00}", (lin.GrossWgt - lin.Tare) * -1);
                                                }
                                                else
                                                {
                                                    dataToPrint = string.Format("{0:0.00}", lin.GrossWgt - lin.Tare);
                                                }
                                            }
                                            break;
                                        case "[calcNetPrc]":
                                            // An each-priced line with only cases picked is shown
                                            // per case when the style enables casePricing. For
                                            // example, CaseCnt 12 at GrossPrice 1.25 with CentsOff
                                            // 0.50 prints 14.50. This also switches on caseOnly
                                            // for the later columns of the row.
                                            if (lin.UnitType == "E" && lin.PickQty == 0 && lin.CasePickQty > 0 && invoiceStyles[0].casePricing)
                                            {
                                                caseOnly = true;

                                                dataToPrint = string.Format("{0:C2}", (lin.CaseCnt * lin.GrossPrice) - lin.CentsOff);
                                            }
                                            else
                                            {
                                                dataToPrint = string.Format("{0:C2}", lin.GrossPrice - lin.CentsOff);
                                            }
                                            break;
                                        case "[calcPrice]":
                                            if (lin.UnitType == "E" && lin.PickQty == 0 && lin.CasePickQty > 0 && invoiceStyles[0].casePricing)
                                            {
                                                caseOnly = true;

                                                dataToPrint = string.Format("{0:C2}", lin.CaseCnt * lin.GrossPrice);
                                            }
                                            else
                                            {
                                                dataToPrint = string.Format("{0:C2}", lin.GrossPrice);
                                            }
                                            break;
                                        case "[calcCents]":

                                            // Cents off prints only when positive, and only if the
                                            // promo flag is "false", or both the promo flag and
                                            // show-cents flag are "true" (case-insensitively).
                                            if ((NullSafeToLower(lin.PromoPrcFlag) == "true" && NullSafeToLower(lin.PromoShowCents) == "true") ||
                                                NullSafeToLower(lin.PromoPrcFlag) == "false")
                                            {
                                                if (lin.CentsOff > 0)
                                                {
                                                    dataToPrint = string.Format("{0:C2}", lin.CentsOff);
                                                }
                                            }
                                            break;
                                        // Case and piece picks print as stored with no sign
                                        // change. Only [calcTotPickQty] is negated for returns.
                                        case "[CasePickQty]":
                                            totalColName = "totalCaseQty";
                                            dataToPrint = lin.CasePickQty.ToString();
                                            break;
                                        case "[PickQty]":
                                            totalColName = "totalPcQty";
                                            dataToPrint = lin.PickQty.ToString();
                                            break;
                                        // The total picked units are CasePickQty × CaseCnt +
                                        // PickQty, negated for return transactions.
                                        case "[calcTotPickQty]":
                                            totalColName = "totalQty";
                                            if (transactionType == "R")
                                            {
                                                dataToPrint = ((lin.CasePickQty * lin.CaseCnt + lin.PickQty) * -1).ToString();
                                            }
                                            else
                                            {
                                                dataToPrint = (lin.CasePickQty * lin.CaseCnt + lin.PickQty).ToString();
                                            }
                                            break;
                                        // The unit is CS in case-only mode, EA for unit types
                                        // containing "E", and LB otherwise.
                                        case "[calcPriceUOM]":

                                            if (caseOnly)
                                            {
                                                dataToPrint = "CS";
                                            }
                                            else if (lin.UnitType.Contains("E"))
                                            {
                                                dataToPrint = "EA";
                                            }
                                            else
                                            {
                                                dataToPrint = "LB";
                                            }

                                            break;
                                            #endregion
                                    }

                                    // The row uses the header's positioning rule so values sit
                                    // under their titles. charLoc captures the same X so the
                                    // totals row can align with it.
                                    if (column2.Map != "[Upc]")
                                    {
                                        if (column < 1)
                                        {
                                            charLoc = 0;
                                        }
                                        else
                                        {
                                            if (column2.Map == "[calcTotPickQty]" || column2.Map == "[calcNetWgt]")
                                            {
                                                charLoc = (charPostn + (charSpace * 14) + 25);
                                            }
                                            else
                                            {
                                                charLoc = (charPostn + (charSpace * 14));
                                            }
                                        }

                                        // colCount, reset per row, picks the X 0 slot for the
                                        // row's first cell. column still holds the header count,
                                        // and for the first cell charPostn and charSpace are 0, so
                                        // charLoc is also 0.
                                        if (colCount < 1)
                                        {
                                            invoice += "! U1 X 0 " + Truncate(dataToPrint, column2.Truncate) + " ";
                                        }
                                        else if (column2.Map == "[calcTotPickQty]" || column2.Map == "[calcNetWgt]")
                                        {
                                            invoice += "! U1 X " + (charPostn + (charSpace * 14) + 25) + " " + Truncate(dataToPrint, column2.Truncate) + " ";
                                        }
                                        else
                                        {
                                            invoice += "! U1 X " + (charPostn + (charSpace * 14)) + " " + Truncate(dataToPrint, column2.Truncate) + " ";
                                        }

                                        if (column < 1)
                                        {
                                            charPostn = 0;
                                        }
                                        else
                                        {
                                            charPostn = charPostn + (charSpace * 14);
                                        }

                                        charSpace = column2.Size;
                                        colCount++;

                                        double.TryParse(dataToPrint, out double i);

                                        // Positions are recorded only while processing the first
                                        // line, which gives one totals entry per printed column in
                                        // column order.
                                        if (first)
                                        {
                                            totals.Add(new KeyValuePair<string, int>(totalColName, charLoc));
                                        }
                                    }

                                    column2 = null;
                                }

                                // With a [Upc] column in the style and barcodes turned off, the
                                // chain's item code prints as text on its own line.
                                if ((orderedColumns.Find(x => x.uniqueFieldName == "[Upc]") != null) && !invoiceStyles[0].showBarcodes)
                                {
                                    var chainItems = await App.ItemRepo.GetChainItemsById(customer[0].ChainId, lin.ItemId);

                                    if (chainItems.Count > 0)
                                    {
                                        string chainItem = "";

                                        // Codes shorter than 12 characters get the digit from
                                        // GetCheckSum appended. The += also writes the longer
                                        // value back into the ChainItem of the row just read.
                                        if (chainItems[0].ChainItem.Length < 12)
                                        {
                                            string checkDigit = GetCheckSum(chainItems[0].ChainItem);

                                            chainItem = chainItems[0].ChainItem += checkDigit;
                                        }
                                        else
                                        {
                                            chainItem = chainItems[0].ChainItem;
                                        }

                                        invoice += "\r\n! U1 X 0 UPC: " + chainItem;
                                    }
                                }

                                // With showBarcodes on, a UPC-A barcode is printed through the
                                // CPCL UTILITIES command block, with its human-readable text
                                // turned off. The code is then printed as spaced text below it,
                                // and a bold notice appears when the chain has no item code.
                                if (invoiceStyles[0].showBarcodes)
                                {
                                    var chainItems = await App.ItemRepo.GetChainItemsById(customer[0].ChainId, lin.ItemId);

                                    if (chainItems.Count > 0)
                                    {
                                        string chainItem = "";

                                        if (chainItems[0].ChainItem.Length < 12)
                                        {
                                            string checkDigit = GetCheckSum(chainItems[0].ChainItem);

                                            chainItem = chainItems[0].ChainItem += checkDigit;
                                        }
                                        else
                                        {
                                            chainItem = chainItems[0].ChainItem;
                                        }

                                        invoice += "! U1 X 0 \r\n" +
                                            "! UTILITIES \r\nLEFT \r\n" +
                                            "BARCODE UPCA 2 1 45 0 20 " + chainItem + "\r\n" +
                                            "BARCODE-TEXT OFF \r\n" +
                                            "PRINT\r\n\r\n\r\n" +
                                            "! U1 X 0 ! U1 SETSP 4    " + chainItem + " ! U1 SETSP 0 \r\n";
                                    }
                                    else
                                    {
                                        invoice += "\r\n" + "! U1 X 0 " + "! U1 SETBOLD 2 UPC for item not found. ! U1 SETBOLD 0 \r\n";
                                    }
                                }

                                // Sales lines add to the sales sums, including the rounded line
                                // price in subTot. Return lines go only into the ret* sums.
                                if (returnHdr != true)
                                {
                                    cases += lin.CasePickQty;
                                    pieces += lin.PickQty;
                                    caseCntTotal += lin.CaseCnt;
                                    qtyTotal += (lin.CasePickQty * lin.CaseCnt + lin.PickQty);

                                    // Net weight uses the same rule as the printed weight column,
                                    // but unsigned, so the sign is applied only when the totals
                                    // print.
                                    if (lin.UnitType == "E")
                                    {
                                        var itemOD = await App.ItemRepo.GetItemByItemIdAsync(lin.ItemId);

                                        netWeightTotal += ((lin.PickQty + lin.CasePickQty * lin.CaseCnt) * itemOD[0].StdWgt);
                                    }
                                    else
                                    {
                                        netWeightTotal += (lin.GrossWgt - lin.Tare);
                                    }

                                    grossPriceTotal += (lin.GrossPrice);
                                    netPriceTotal += (lin.GrossPrice - lin.CentsOff);
                                    tare += lin.Tare;
                                    cntOff += lin.CentsOff;
                                    yldPrc += lin.YieldPrice;
                                    extYld += lin.ExtYield;
                                    subTot += Math.Round(linData[0].ExtPrice, 2, MidpointRounding.AwayFromZero);
                                    ordQtyTotal += lin.OrdQty;
                                }
                                else
                                {
                                    retCases += lin.CasePickQty;
                                    retPieces += lin.PickQty;
                                    retQty += (lin.CasePickQty * lin.CaseCnt + lin.PickQty);

                                    if (lin.UnitType == "E")
                                    {
                                        var itemOd = await App.ItemRepo.GetItemByItemIdAsync(lin.ItemId);

                                        retWgt += ((lin.PickQty + lin.CasePickQty * lin.CaseCnt) * itemOd[0].StdWgt);
                                    }
                                    else
                                    {
                                        retWgt += (lin.GrossWgt - lin.Tare);
                                    }

                                    retExt += Math.Round(linData[0].ExtPrice, 2, MidpointRounding.AwayFromZero);
                                }

                                // Every tenth row the buffer is written and cleared, followed by a
                                // one-second pause. In that case no extra blank line is appended.
                                rowCount++;

                                if (rowCount == 10)
                                {
                                    rowCount = 0;

                                    connection.Write(Encoding.UTF8.GetBytes(invoice));
                                    invoice = "";

                                    await Task.Delay(1000);
                                }
                                else
                                {
                                    invoice += "\r\n";//+1 NL so we don't drop too much space w/ empty columns (only 1 line vs. 2) and not 3 lines
                                }

                                first = false;
                                totalColName = null;
                                linData = null;
                            }

                            // Remaining rows are flushed before the totals and summary section.
                            connection.Write(Encoding.UTF8.GetBytes(invoice));
                            invoice = "";

                            await Task.Delay(1000);

                            // Without any return lines, the sales totals print here. Otherwise the
                            // sales totals already printed before the first return row, and return
                            // totals print instead.
                            if (!returnHdr)
                            {
                                invoice += "\r\n ! U1 X 70 ! U1 SETSP 3 ! U1 SETBOLD 1 Sales Totals: ! U1 SETSP 0 ! U1 X 270 ";
                                foreach (var total in totals)
                                {
                                    switch (total.Key)
                                    {
                                        case "totalCaseQty":
                                            if (transactionType == "R")
                                            {
                                                invoice += "! U1 X " + total.Value + " " + (cases * -1).ToString();
                                            }
                                            else
                                            {
                                                invoice += "! U1 X " + total.Value + " " + cases.ToString();
                                            }
                                            break;
                                        case "totalPcQty":
                                            if (transactionType == "R")
                                            {
                                                invoice += "! U1 X " + total.Value + " " + (pieces * -1).ToString();
                                            }
                                            else
                                            {
                                                invoice += "! U1 X " + total.Value + " " + pieces.ToString();
                                            }
                                            break;
                                        case "totalQty":
                                            if (transactionType == "R")
                                            {
                                                invoice += "! U1 X " + total.Value + " " + (qtyTotal * -1).ToString();
                                            }
                                            else
                                            {
                                                invoice += "! U1 X " + total.Value + " " + qtyTotal.ToString();
                                            }
                                            break;
                                        case "totalNetWeight":
                                            if (transactionType == "R")
                                            {
                                                invoice += "! U1 X " + total.Value + " " + string.Format("-{0:0.00}", netWeightTotal);
                                            }
                                            else
                                            {
                                                invoice += "! U1 X " + total.Value + " " + string.Format("{0:0.00}", netWeightTotal);
                                            }
                                            break;
                                        case "totalExtPrice":
                                            if (transactionType == "R")
                                            {
                                                invoice += "! U1 X 700 " + string.Format("-{0:C2}", subTot);
                                            }
                                            else
                                            {
                                                invoice += "! U1 X 700 " + string.Format("{0:C2}", subTot);
                                            }
                                            break;
                                        case "totalOrdQty":
                                            if (transactionType == "R")
                                            {
                                                invoice += "! U1 X " + total.Value + " " + (ordQtyTotal * -1).ToString();
                                            }
                                            else
                                            {
                                                invoice += "! U1 X " + total.Value + " " + ordQtyTotal.ToString();
                                            }
                                            break;
                                    }
                                }
                                invoice += "\r\n";
                            }
                            else
                            {
                                // Return totals are always negated, whatever the transaction type.
                                // There is no ordered-quantity total for returns.
                                invoice += "\r\n ! U1 X 70 ! U1 SETSP 3 ! U1 SETBOLD 1 Return Totals: ! U1 SETSP 0 ! U1 X 270 ";
                                foreach (var total in totals)
                                {
                                    switch (total.Key)
                                    {
                                        case "totalCaseQty":
                                            invoice += "! U1 X " + total.Value + " " + (retCases * -1).ToString();
                                            break;
                                        case "totalPcQty":
                                            invoice += "! U1 X " + total.Value + " " + (retPieces * -1).ToString();
                                            break;
                                        case "totalQty":
                                            invoice += "! U1 X " + total.Value + " " + (retQty * -1).ToString();
                                            break;
                                        case "totalNetWeight":
                                            invoice += "! U1 X " + total.Value + " " + string.Format("-{0:0.00}", retWgt);
                                            break;
                                        case "totalExtPrice":
                                            invoice += "! U1 X 700 " + string.Format("-{0:C2}", retExt);
                                            break;
                                    }
                                }
                                invoice += "\r\n";
                            }

                            // Net sales are sales minus returns, for example 120.00 - 20.00 =
                            // 100.00. The discount and surcharge below are based on this net
                            // figure.
                            if (returnHdr)
                            {
                                subTot -= retExt;
                            }

                            // On a return transaction the amount prints with a leading minus at X
                            // 702 instead of X 699.
                            if (transactionType == "R")
                            {
                                invoice += "\r\n ! U1 X 460 ! U1 SETBOLD 1 Net Sales: ! U1 SETSP 0 ! U1 X 702 " + string.Format("-{0:C2}", subTot);
                            }
                            else
                            {
                                invoice += "\r\n ! U1 X 460 ! U1 SETBOLD 1 Net Sales: ! U1 SETSP 0 ! U1 X 699 " + string.Format("{0:C2}", subTot);
                            }

                            // The volume discount is the volume-discount weight times a tiered
                            // rate: 2% from 50, 4% from 100, 6% from 750 and 7% from 2500, with 5%
                            // in between, from 300 up to 750. For example, a weight of 120 gives
                            // 120 × 0.04 = 4.80. Below 50 it stays 0.
                            double volumeDisc = 0;

                            if (customer[0].VolumeDisc)
                            {
                                decimal vdw = await App.ItemRepo.GetVolumeDiscWgt(slshdrId);

                                if (vdw >= 50 && vdw < 100)
                                {
                                    volumeDisc = (double)(decimal.Multiply(vdw, Convert.ToDecimal(.02)));
                                }
                                else if (vdw >= 100 && vdw < 300)
                                {
                                    volumeDisc = (double)(decimal.Multiply(vdw, Convert.ToDecimal(.04)));
                                }
                                else if (vdw >= 300 && vdw < 750)
                                {
                                    volumeDisc = (double)(decimal.Multiply(vdw, Convert.ToDecimal(.05)));
                                }
                                else if (vdw >= 750 && vdw < 2500)
                                {
                                    volumeDisc = (double)(decimal.Multiply(vdw, Convert.ToDecimal(.06)));
                                }
                                else if (vdw >= 2500)
                                {
                                    volumeDisc = (double)(decimal.Multiply(vdw, Convert.ToDecimal(.07)));
                                }
                            }

                            // The discount line prints whenever the percentage or the volume
                            // amount is positive. The repository discount flag is set only on the
                            // first print.
                            if (customer[0].Discount + volumeDisc > 0)
                            {
                                if (slsHdr[0].PrtFlag != "Y")
                                {
                                    await App.ItemRepo.SetDiscount(slshdrId);
                                }

                                // For example, a subTot of 100.00 with a 5 percent discount and a
                                // 4.80 volume discount gives 5.00 + 4.80 = 9.80.
                                dscnt = ((subTot) * (customer[0].Discount / 100)) + volumeDisc;

                                invoice += "\r\n ! U1 X 460 Discount: ! U1 X 699 " + string.Format("-{0:C2}", dscnt);
                            }

                            await App.ItemRepo.GetSlsHdrById(slshdrId);

                            // The surcharge is looked up by the customer's surchargeId. The
                            // repository flag is set only on a header not yet printed, but the
                            // surcharge line prints on every copy.
                            List<Models.Surcharges> surchargeData = await App.ItemRepo.GetSurchargeById(customer[0].surchargeId);

                            if (surchargeData.Count > 0)
                            {
                                if (slsHdr[0].PrtFlag != "Y")
                                {
                                    await App.ItemRepo.SetSurcharge(slshdrId);
                                }

                                // A percentage applies to net sales before discount, for example 3
                                // percent of 100.00 is 3.00. A positive flat amount is used only
                                // when there is no positive percentage.
                                if (surchargeData[0].surchargePct > 0)
                                {
                                    surchargeAmt = subTot * (surchargeData[0].surchargePct / 100);

                                    invoice += "\r\n ! U1 X 460 " + surchargeData[0].surchargeName + "! U1 X 699 " + string.Format("{0:C2}", surchargeAmt);
                                }
                                else if (surchargeData[0].surchargeAmt > 0)
                                {
                                    surchargeAmt = surchargeData[0].surchargeAmt;

                                    invoice += "\r\n ! U1 X 460 " + surchargeData[0].surchargeName + "! U1 X 699 " + string.Format("{0:C2}", surchargeAmt);
                                }
                            }

                            // The total due is net sales minus discount plus surcharge, for
                            // example 100.00 - 9.80 + 3.00 = 93.20. Returns show it with a leading
                            // minus.
                            if (transactionType == "R")
                            {
                                invoice += "\r\n ! U1 X 460 Total Amount Due: ! U1 X 702 " + string.Format("-{0:C2}", ((subTot - dscnt) + surchargeAmt));
                            }
                            else
                            {
                                invoice += "\r\n ! U1 X 460 Total Amount Due: ! U1 X 699 " + string.Format("{0:C2}", ((subTot - dscnt) + surchargeAmt));
                            }

                            // The previous balance prints only when the customer has no open AR
                            // rows and PrtBal is set. Customers with open AR get the itemised list
                            // after the signature instead.
                            var openAR = await App.ItemRepo.GetOpenARByCustomer(customer[0].CustomerId);

                            if (transactionType != "O" && openAR.Count == 0 && customer[0].PrtBal)
                            {
                                invoice += "\r\n ! U1 X 460 Previous Balance: ! U1 X 699 " + string.Format("{0:C2}", customer[0].Balance);
                            }

                            // Customer, chain and system comments each print only when the style
                            // enables them and the text is non-empty. Otherwise two line breaks
                            // are added in their place.
                            if (invoiceStyles[0].showCustComments && customer[0].Comments != "" && customer[0].Comments != null)
                            {
                                invoice += "\r\n";

                                invoice += "! U1 X 0 Customer Comments: ";

                                invoice += " ! U1 X 400 " + Truncate(customer[0].Comments, 50) + "\r\n";
                            }
                            else
                            {
                                invoice += "\r\n\r\n";
                            }

                            if (invoiceStyles[0].showChainComments && chain[0].Comments != "" && chain[0].Comments != null)
                            {
                                invoice += "\r\n";

                                invoice += "! U1 X 0 Chain Comments: ";

                                invoice += " ! U1 X 400 " + Truncate(chain[0].Comments, 50) + "\r\n";
                            }
                            else
                            {
                                invoice += "\r\n\r\n";
                            }

                            if (invoiceStyles[0].showComments && controlData[0].Comments != "" && controlData[0].Comments != null)
                            {
                                invoice += "\r\n";
                                invoice += "! U1 X 0 System Comments: ";
                                invoice += " ! U1 X 400 " + Truncate(controlData[0].Comments, 50) + "\r\n\r\n";
                            }
                            else
                            {
                                invoice += "\r\n\r\n";
                            }

                            totals = null;
                            reasonDescription = null;
                            surchargeData = null;
                        }

                        #region Print Close(1-9)

                        // The final block has its own try and finally so that a failure while
                        // printing is logged with the transaction details and the connection is
                        // closed when still connected.
                        connection.Open();
                        try
                        {
                            connection.Write(Encoding.UTF8.GetBytes(invoice));

                            // Non-orders switch the printer to ZPL, send a format with inverted
                            // orientation (^POI) and a 120-dot label length, and then print the
                            // signature at X 250, Y 0, scaled to 450 × 140, outside any format.
                            if (transactionType != "O")
                            {
                                connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"zpl\"\r\n"));
                                connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"zpl\"\r\n"));

                                var printer = ZebraPrinterFactory.GetInstance(connection);

                                connection.Write(Encoding.UTF8.GetBytes("^XA^POI^LL120^XZ\r\n"));

                                printer.PrintImage(signature, 250, 0, 450, 140, false);
                            }

                            // The thank-you line needs the switch back to line-print mode because
                            // the signature may have left the printer in ZPL.
                            if (invoiceStyles[0].ThankYou == 1)
                            {
                                String thankYou = "\r\n\r\n" + "! U1 SETLP 7 0 24 ! U1 SETMAG 0 0                               Thank you";

                                connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                                connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));

                                connection.Write(Encoding.UTF8.GetBytes(thankYou));
                            }

                            // The open AR list prints only while Print.printCopy is true, so a
                            // second copy, which runs with printCopy cleared, leaves it out.
                            if (Print.printCopy && transactionType != "O")
                            {
                                var openAR2 = await App.ItemRepo.GetOpenARByCustomer(customer[0].CustomerId);

                                if (openAR2.Count > 0)
                                {
                                    invoice = "";

                                    invoice += "\r\n ! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 \r\n" +
                                    "! U1 X 275 ! U1 SETSP 1 Open Accounts Receivable \r\n\r\n" +
                                    "! U1 X 0 ! U1 SETSP 0 Transaction/Check No. ! U1 X 300 Type ! U1 X 500 Date ! U1 X 700 Amount \r\n " +
                                    "! U1 SETMAG 0 0 ! U1 SETBOLD 1 ! U1 X 0 ---------------------------------------------------------------------\r\n";

                                    invoice += " ! U1 SETMAG 1 1 ! U1 SETBOLD 0 ";

                                    double aRAmt = 0;

                                    foreach (var ar in openAR2)
                                    {
                                        String trxType = "";

                                        // trxType codes I, R, O and P map to readable labels. Any
                                        // other code prints an empty type.
                                        switch (ar.trxType)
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

                                        invoice += "! U1 X 0 " + ar.refNo + " ! U1 X 300 " + trxType + " ! U1 X 500 " + ar.trxDate.ToString("MM/dd/yyyy") + " ! U1 X 700 " + string.Format("{0:C2}", ar.openAmount) +
                                            "\r\n";

                                        // aRAmt sums the openAmount values of every listed entry,
                                        // for the closing line.
                                        aRAmt += ar.openAmount;
                                    }

                                    invoice += "\r\n\r\n" +
                                        " ! U1 X 300 ! U1 SETBOLD 2 Total QB AR / Previous Balance: ! U1 X 700 " + string.Format("{0:C2}", aRAmt);
                                    connection.Write(Encoding.UTF8.GetBytes(invoice));
                                }
                            }

                            // The printer is left in line-print mode and blank lines are fed to
                            // advance the paper.
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));

                            connection.Write(Encoding.UTF8.GetBytes("    \r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n"));

                            //Backup System...
                            await Backup.DoBackup();

                            // printed becomes true only after the final writes and the backup
                            // complete. An exception in either leaves it false, so none of the
                            // post-print updates below run.
                            printed = true;
                            Log.Information("{@Transaction} printed to {Printer}", slsHdr, controlData[0].MacAddress);
                        }
                        catch (Exception ex)
                        {
                            // Errors in the final block are logged with the header list and
                            // printer address, and a generic alert is shown.
                            Log.Error("There was an {@Error} printing {@Transaction} to {Printer}", ex, slsHdr, controlData[0].MacAddress);
                            await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "There was an issue printing.", ErrorOptions.TEXT);
                        }
                        finally
                        {
                            // The connection is closed only when still connected, whether or not
                            // printing succeeded.
                            if (connection.Connected == true)
                            {
                                connection.Close();
                            }
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // This catch covers failures before the final block, such as connection
                        // setup, lookups and page building.
                        connection?.Close();
                        Log.Error("There was an {@Error} printing {@Transaction} to {Printer}", ex, controlData[0].MacAddress);
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "There was an issue printing.", ErrorOptions.TEXT);
                    }
                }
            }
            else
            {
                // This branch is reached only when no control rows exist.
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "Please set your Truck Code in Settings before printing.", ErrorOptions.TEXT);
            }

            if (printed)
            {
                // Invoices and returns printed while printCopy is set ask whether the print is OK.
                // A yes commits the transaction, and a no reprints through a nested call.
                if ((transactionType == "I" || transactionType == "R") && Print.printCopy)
                {
                    string msg = "";

                    if (printSecondCopy)
                    {
                        msg = "✔\n\nTransaction print OK?\n\nSecond copy will print next...";
                    }
                    else
                    {
                        msg = "✔\n\nTransaction print OK?";
                    }

                    if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeSuccess.wav", "Attention", msg, 2))
                    {
                        // DEX customers skip this commit step. Their commit happens in the DEX
                        // block below, after the DEX prompt.
                        if (!dexItem)
                        {
                            // The header is re-read so a print flag set by an earlier pass is
                            // seen. Inventory and customer balance change only while PrtFlag is
                            // not yet "Y", which keeps reprints from deducting twice.
                            var slsHdr2 = await App.ItemRepo.GetSlsHdrByIdAsync(slshdrId);
                            var slsLinData2 = await App.ItemRepo.GetSlsLinAsync(slshdrId);

                            if (slsHdr2[0].PrtFlag != "Y")
                            {
                                foreach (var lin in slsLinData2)
                                {
                                    var truckData = await App.ItemRepo.GetTruckItemData(lin.ItemId);

                                    // Each line is deducted from truck inventory by its total
                                    // picked units and net weight through UpdateInventory.
                                    int totQty = lin.CasePickQty * lin.CaseCnt + lin.PickQty;
                                    double lineNetWeight = lin.GrossWgt - lin.Tare;

                                    await UpdateInventory(controlData, truckData, lin.ItemId, lin.ItemCode, totQty, lineNetWeight, false);
                                }

                                // The customer balance gets the same subtotal minus discount plus
                                // surcharge that was printed as the amount due.
                                await App.ItemRepo.UpdateCustomerBalance(subTot - dscnt + surchargeAmt.Value, slsHdr2[0].CustomerId, slsHdr2[0].Type, false);
                            }

                            // The refresh message is sent on MessagingCenter only when setting the
                            // print flag reports affected rows.
                            if (await App.ItemRepo.SetTransactionPrtFlag("Y", slshdrId, transactionType) > 0)
                            {
                                Xamarin.Forms.MessagingCenter.Send<object, string>(Application.Current, "RefreshTransactions", "");
                            }

                            await App.ItemRepo.UpdateTrxBalance(slshdrId, subTot - dscnt + surchargeAmt.Value);
                        }
                    }
                    else
                    {
                        // Answering no to the confirmation reprints the whole transaction with the
                        // same arguments. That nested call asks again, so the loop ends only on a
                        // yes or a failed print.
                        await PrintTransactionWithSignature(page, slshdrId, transactionType, sigPath);
                    }
                }
                else
                {
                    // Orders, and prints made while printCopy is cleared (such as the second
                    // copy), only mark the transaction printed, with no inventory or balance
                    // change.
                    if (await App.ItemRepo.SetTransactionPrtFlag("Y", slshdrId, transactionType) > 0)
                    {
                        Xamarin.Forms.MessagingCenter.Send<object, string>(Application.Current, "RefreshTransactions", "");
                    }
                }
            }

            // The second copy clears Print.printCopy before calling again, so the nested call
            // skips confirmation, the open AR list and any further copy. Because the header is now
            // flagged, that copy shows the DUPLICATE line.
            if (printed && printSecondCopy && Print.printCopy)
            {
                Print.printCopy = false;

                await Task.Delay(2000);

                await PrintTransactionWithSignature(page, slshdrId, transactionType, sigPath);
            }

            // After a successful print for a DEX customer, the user is offered Dex for this
            // header. Then inventory, customer balance, print flag and transaction balance are
            // committed under the same PrtFlag guard as above.
            if (dexItem && printed)
            {
                string msg = "✔\n\nDex Invoice?";

                if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeSuccess.wav", "Attention", msg, 2))
                {
                    Dex(slshdrId);
                }

                var slsHdr2 = await App.ItemRepo.GetSlsHdrByIdAsync(slshdrId);
                var slsLinData2 = await App.ItemRepo.GetSlsLinAsync(slshdrId);

                if (slsHdr2[0].PrtFlag != "Y")
                {
                    foreach (var lin in slsLinData2)
                    {
                        var truckData = await App.ItemRepo.GetTruckItemData(lin.ItemId);

                        int totQty = lin.CasePickQty * lin.CaseCnt + lin.PickQty;
                        double lineNetWeight = lin.GrossWgt - lin.Tare;

                        await UpdateInventory(controlData, truckData, lin.ItemId, lin.ItemCode, totQty, lineNetWeight, false);
                    }

                    await App.ItemRepo.UpdateCustomerBalance(subTot - dscnt + surchargeAmt.Value, slsHdr2[0].CustomerId, slsHdr2[0].Type, false);
                }

                if (await App.ItemRepo.SetTransactionPrtFlag("Y", slshdrId, transactionType) > 0)
                {
                    Xamarin.Forms.MessagingCenter.Send<object, string>(Application.Current, "RefreshTransactions", "");
                }

                await App.ItemRepo.UpdateTrxBalance(slshdrId, subTot - dscnt + surchargeAmt.Value);
            }

            // The page is re-enabled after all nested calls have returned. The result reports only
            // whether this call's own print succeeded.
            Shell.SetNavBarIsVisible(page, true);
            page.Content.IsEnabled = true;

            return printed;
        }
    }
}
