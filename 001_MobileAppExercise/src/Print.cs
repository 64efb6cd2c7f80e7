/*
 * Builds printer and DEX output for a delivery route app. It holds a modulo-10 check digit helper
 * and a DEX text generator for one sales transaction, which passes its finished text to
 * subscribers through MessagingCenter. It also holds two Bluetooth line-print reports. Dex and
 * both reports start by reading the first Control row from App.ItemRepo, which carries the sender
 * identifiers and the stored printer MAC address. Both reports follow the same sequence: lock the
 * page, check that a printer address is stored, open the connection with up to five attempts,
 * switch the printer to line_print mode, write the text built from "! U1" commands, then unlock
 * the page after either success or a handled failure.
 */
using MobileAppExercise.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xamarin.Forms;
using Zebra.Sdk.Card.Containers;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Settings;
using Serilog;
using System.Text;

namespace MobileAppExercise
{
   public static partial class Print
    {

        #region Functions

        /// <summary>
        /// Computes a modulo-10 check digit for a digit string. Characters at even indexes (first,
        /// third, ...) are summed and tripled, characters at odd indexes are added, and the result
        /// is the amount needed to reach the next multiple of ten. For "03600029145":
        /// 0+6+0+2+1+5=14, tripled is 42, plus 3+0+0+9+4=16 gives 58, so "2" is returned. Any
        /// non-digit character makes Convert.ToInt32 throw, and an empty string returns "0".
        /// </summary>
        public static string GetCheckSum(string upc)
        {
        // OddNumbers collects 0-based even indexes, which are the odd positions when counting from
        // one; EvenNumbers collects the rest.
        string EvenNumbers = "";
        string OddNumbers = "";
        int Sum = 0, Sum2 = 0;
        int Sum3, checkDigit = 0, digit = -1;
        for (int a = 0; a < upc.Length;a++)
        {
            if(a%2 ==0)
            {
                OddNumbers += upc[a].ToString();
            }
            else
            {
                EvenNumbers += upc[a].ToString();
            }
        }
        for (int b = 0; b < OddNumbers.Length; b++)
        {
            Sum += Convert.ToInt32(OddNumbers[b].ToString());
        }
        // Only the OddNumbers group is weighted by three; the EvenNumbers digits are added
        // unweighted in the next loop.
        Sum2 = Sum * 3;
        for (int c = 0; c < EvenNumbers.Length; c++)
        {
            Sum2 += Convert.ToInt32(EvenNumbers[c].ToString());
        }
        Sum = Sum2;
        Sum3 = Sum;
        // Counts up from the weighted sum until its last digit is zero, and the count becomes the
        // check digit, so it is always between 0 and 9. For 58: 8 then 59 (count 1), 9 then 60
        // (count 2), 0 stops, giving 2. A sum already ending in 0 stops at once with 0. digit
        // starts at -1 only so the loop runs at least once.
        while (digit != 0)
        {
           digit = Sum3 % 10;
            Sum3++;
            if(digit !=0)
            {
                checkDigit++;
            }
            
        }
        return checkDigit.ToString();


        }
        #endregion

        /// <summary>
        /// Turns null into an empty string and then lowercases with the current culture, so callers
        /// can compare the result without a null check.
        /// </summary>
        public static string NullSafeToLower(string s)
        {
            if (s == null)
                s = string.Empty;

            return s.ToLower();
        }
        /// <summary>
        /// Returns true only when the first Control row's partnerType equals "bh", ignoring case.
        /// An empty list throws ArgumentOutOfRangeException at the indexing.
        /// </summary>
        private static bool IsBoarsHeadPurveyor(List<Control> control)
        {
            if (control[0].partnerType == null)
                return false;

            if (NullSafeToLower(control[0].partnerType) != "bh")
                return false;

            return true;
        }

        /// <summary>
        /// Dex Produced the DEX Zpl for each print transaction
        /// </summary>
        /// <param name="slshdrId"></param>
        public static async void Dex(int slshdrId)
        {
            // Only the first row of each lookup is read, so each must return at least one row or
            // the indexing below throws. Because the method is async void, the caller cannot await
            // it or catch such an exception, and the text reaches other code only through the
            // message sent at the end.
            List<Control> control = await App.ItemRepo.GetControlData();
            List<SlsHdr> transaction = await App.ItemRepo.GetSlsHdrById(slshdrId);
            List<Customers> customer = await App.ItemRepo.GetCustomerBySlsHdrId(slshdrId);
            // Header block: one key and value per CRLF-terminated line. A null identifier is
            // written as a single space so the key still has a value field.
            string sDex = "ROUTE SAMPLE-1\r\n";
            sDex = sDex + "NAME *Sample Route 1*\r\n";
            sDex = sDex + "DUNS " + (control[0].Duns == null ? " " : control[0].Duns) + "\r\n";
            sDex = sDex + "LOCATION " + (customer[0].SupLoc == null ? " " : customer[0].SupLoc) + "\r\n";
            sDex = sDex + "COMM_ID " + (control[0].CommId == null ? " " : control[0].CommId) + "\r\n";
            // Writes "4010" when DexVersion has any value and " 010" when it is null; the stored
            // version value itself is not copied.
            sDex = sDex + "DEX VERSION " + (customer[0].DexVersion == null ? " " : "4") + "010\r\n";
            sDex = sDex + "STOP 1\r\n";


            // Customer text fields wrapped in asterisks become double-quoted strings when every
            // '*' is replaced at the end.
            sDex = sDex + "CUST_NUMBER " + customer[0].CustomerCode + "\r\n";
            sDex = sDex + "CUST_DUNS " + (customer[0].DunsNo == null ? " " : customer[0].DunsNo) + "\r\n";
            sDex = sDex + "CUST_LOCATION " + (customer[0].RecLoc == null ? " " : customer[0].RecLoc) + "\r\n";
            sDex = sDex + "CUST_COMM_ID " + (customer[0].CommId == null ? " " : customer[0].CommId) + "\r\n";
            sDex = sDex + "CUST_NAME *" + customer[0].Name + "*\r\n";
            sDex = sDex + "CUST_ADDR *" + customer[0].Address + "*\r\n";
            sDex = sDex + "CUST_CITY *" + customer[0].City + "*\r\n";
            sDex = sDex + "CUST_STATE *" + customer[0].State + "*\r\n";
            sDex = sDex + "CUST_ZIP *" + customer[0].Zip + "*\r\n";
            sDex = sDex + "CUST_PHONE1 *" + customer[0].Phone1 + "*\r\n";
            // The second phone number and the order type are fixed text, not taken from the
            // records.
            sDex = sDex + "CUST_PHONE2 555 - 555 - 0100\r\n";


            sDex = sDex + "INVOICE " + transaction[0].RefNo + "\r\n";
            sDex = sDex + "ORDER_TYPE DELIVERY\r\n";

            // Each sales line becomes one PRODUCT block. The item and chain-item lookups run per
            // line, and both must return at least one row.
            List<SlsLin> lines = await App.ItemRepo.GetSlsLinAsync(slshdrId);
            foreach(SlsLin line in lines)
            {
                List<Items> item = await App.ItemRepo.GetItemByItemIdAsync(line.ItemId);
                List<ChainItems> chainItem = await App.ItemRepo.GetChainItemsById(customer[0].ChainId, line.ItemId);
                sDex = sDex + "PRODUCT " + line.ItemCode + "\r\n";
                // A non-empty chain-specific code takes precedence over the item's own UPC. The
                // same choice is repeated for the extra case code below.
                if (chainItem[0].ChainItem != "")
                {
                    sDex = sDex + "UPC " + chainItem[0].ChainItem;
                }
                else
                {
                    sDex = sDex + "UPC " + item[0].UPC;
                }
                // For a line sold by the case in each-type units with no loose eaches, the UPC
                // line also repeats the chosen code and appends the item's case count, giving a
                // line shaped like "UPC code code 12".
                if (line.Unit == "C" && line.PickQty == 0 && line.UnitType == "E")
                {
                    if (chainItem[0].ChainItem != "")
                    {
                        sDex = sDex + " " + chainItem[0].ChainItem + " " + item[0].CaseCnt.ToString();
                    }
                    else
                    {
                        sDex = sDex + " " + item[0].UPC + " " + item[0].CaseCnt.ToString();
                    }
                }
                // Ends the UPC line on every branch.
                sDex += "\r\n";


                sDex = sDex + "DESC *" + item[0].Description + "*\r\n";
                // Quantity and price depend on the unit. Non-each types are sold by net weight,
                // which is GrossWgt minus Tare, priced per pound. Full cases report the case
                // quantity with the price scaled to a case. Mixed case lines report total eaches
                // at the unit price. Any other line reports PickQty.
                if (line.UnitType != "E")
                {
                    sDex = sDex + "QUANT " + (line.GrossWgt - line.Tare).ToString() + "\r\nPRICE " + line.GrossPrice.ToString() + "\r\nPACKTYPE LB\r\n";
                }
                else if (line.Unit == "C")
                {
                    if (line.PickQty == 0)
                    {
                        // The case price uses the item's CaseCnt, while the quantity is
                        // CasePickQty. For example, GrossPrice 2 with CaseCnt 12 prints PRICE 24
                        // under PACKTYPE CA.
                        sDex = sDex + "QUANT " + line.CasePickQty.ToString() + "\r\nPRICE " + (line.GrossPrice * item[0].CaseCnt).ToString() + "\r\nPACKTYPE CA\r\n";
                    }
                    else
                    {
                        // Converts cases to eaches using the line's own CaseCnt: CasePickQty 2,
                        // CaseCnt 12 and PickQty 3 give QUANT 27. No PACKTYPE line is written on
                        // this branch or the next.
                        sDex = sDex + "QUANT " + (line.CasePickQty * line.CaseCnt + line.PickQty).ToString() + "\r\nPRICE " + line.GrossPrice.ToString() + "\r\n";
                    }
                }
                else
                {
                    sDex = sDex + "QUANT " + line.PickQty.ToString() + "\r\nPRICE " + line.GrossPrice.ToString() + "\r\n";
                }

                // An ADJUSTMENT line is added only for a non-zero CentsOff. The fixed "A 499 02
                // 123456789" text is written as is, and the text after "$" is an amount over a
                // unit count.
                if (line.CentsOff != 0)
                {
                    if (line.Unit == "C")
                    {
                        if (line.PickQty == 0)
                        {
                            // Full-case lines scale the allowance to the case, so CentsOff 5 with
                            // CaseCnt 12 writes "$ 60/12". Every other line writes the per-unit
                            // amount over 1.
                            sDex = sDex + "ADJUSTMENT A 499 02 123456789 $ " + (line.CentsOff * line.CaseCnt).ToString() + "/" + line.CaseCnt.ToString() + " \r\n";
                        }
                        else
                        {
                            sDex = sDex + "ADJUSTMENT A 499 02 123456789 $ " + line.CentsOff.ToString() + "/1 \r\n";
                        }
                    }
                    else
                    {
                        sDex = sDex + "ADJUSTMENT A 499 02 123456789 $ " + line.CentsOff.ToString() + "/1 \r\n";
                    }
                }
            } //End For Each
            // Swaps every asterisk for a double quote, including any asterisk inside customer or
            // item text.
            sDex = sDex.Replace("*", "\"");
            // Subscribers to "PerformDexAction" on Application.Current receive the finished text;
            // nothing is returned to the caller.
            MessagingCenter.Send(Application.Current, "PerformDexAction", sDex);
        } 

        /// <summary>
        /// Prints the open-order report for the given date range, grouped by item when orderBy is
        /// "Item" and by customer otherwise. Returns true only when every write and the final close
        /// finished without an exception; sStartDate and sEndDate are passed to the query and
        /// printed as given.
        /// </summary>
        public static async Task<bool> PrintOpenOrderRpt(ContentPage page, object viewModel, string orderBy, string sStartDate, string sEndDate)
        {
            // The navigation bar is hidden and the content disabled while printing. Both are
            // restored at the end of every path that completes.
            Shell.SetNavBarIsVisible(page, false);

            page.Content.IsEnabled = false;

            bool printed = false;
            bool bItem = true;
            List<Control> control = await App.ItemRepo.GetControlData();

            ColumnField oColumnField = new ColumnField();
            oColumnField.FieldList();

            if (orderBy == "Item")
                bItem = true;
            else
                bItem = false;


            // control[0] has the last successful print information
            if (control.Count > 0)
            {
                // An empty control list means no settings row exists, which is handled by the
                // final else. A row without a MAC address means no printer has been connected.
                if (control[0].MacAddress == null || control[0].MacAddress == "")
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav",
                        "Error", "You are not connected to a printer.\n\nConnect to a printer by navigating to Settings --> Connect Printer, and try again.",
                        ErrorOptions.TEXT);
                }
                else
                {
                    Connection connection = null;
                     try
                    {
                        // The connection is closed immediately, so the Open attempts below start
                        // from a closed connection.
                        connection = DependencyService.Get<IConnectionManager>().GetBluetoothConnection(control[0].MacAddress);
                        connection.Close();


                        List<OpenOrderDisplay> rows;
                        // The sort column passed to GetOpenOrders must match the grouping key,
                        // because the grouping below only detects changes between consecutive
                        // rows.
                        if (bItem)
                            rows = await App.ItemRepo.GetOpenOrders(sStartDate, sEndDate,"Items.ItemCode");
                        else
                            rows = await App.ItemRepo.GetOpenOrders(sStartDate, sEndDate, "Customers.CustomerCode");

                        string sendData = control[0].logoZPL + "^XZ";
                        string zppl = "";

                        // Tries Open up to five times and stops at the first success. Failures are
                        // swallowed, so after five failures execution still continues to the
                        // writes, and any exception they raise is handled by the outer catch.
                        for (int x = 1; x <= 5; x++)
                        {
                            try
                            {
                                connection.Open();
                                break;
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }

                        // These two setvar commands switch the printer to line-print mode before
                        // the "! U1" formatted text is sent.
                        connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                        connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));

                        // Title line: the date, the report name, and a 12-hour time formatted with
                        // the invariant culture, such as "02:05:09:PM".
                        zppl = zppl + "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 " + System.DateTime.Now.ToString("MM/dd/yyyy") +
                                "! U1 X 300 OPEN ORDER REPORT ! U1 X 650 " + DateTime.Now.ToString("hh:mm:ss:tt", CultureInfo.InvariantCulture) + "\r\n";
                      
                        zppl = zppl + "! U1 SETLP 7 0 40 ! U1 SETSP 1 Date Range : " + sStartDate + " - " + sEndDate + "\r\n";

                        {
                            int subTotalCases = 0;
                            int subTotalQty = 0;
                            string pickTo = "";

                            // pickTo holds the current group key, and any row whose key differs
                            // from it starts a new group. The first group prints the column header
                            // for group lines; each later group first closes the previous group
                            // with its subtotal line. With & both operands are evaluated, but the
                            // result matches && here.
                            foreach (OpenOrderDisplay row in rows)
                            {
                                if ((bItem == true & pickTo != row.ItemCode) || (bItem == false & pickTo != row.CustomerCode))
                                {
                                    if (pickTo != "")
                                    {

                                        zppl = zppl + "\r\n\r\n ! U1 X 400 ! U1 SETSP 1 ! U1 SETBOLD 1 Total Qty: ! U1 SETSP 1 ! U1 X 600 " + Truncate(subTotalCases.ToString(), 10) + " ! U1 X 700 " + Truncate(subTotalQty.ToString(), 10) + "\r\n\r\n\r\n";
                                        zppl = zppl + "! U1 SETBOLD 2 ";
                                        if (bItem == true & pickTo != row.ItemCode)
                                        {
                                            zppl = zppl + " ! U1 X 0 " + row.ItemCode + "  ! U1 X 120 " + row.Description + "\r\n\r\n";
                                        }
                                        else if (bItem == false & pickTo != row.CustomerCode)
                                        {
                                            zppl = zppl + " ! U1 X 0 " + row.CustomerCode + "  ! U1 X 120 " + row.Name + "\r\n\r\n";
                                        }
                                    }
                                    else
                                    {
                                        if (bItem)
                                        {
                                            zppl = zppl + "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 1 ! U1 X 0 Item ! U1 X 120 Description\r\n" +
                                            "! U1 X 0 -------  -------------------------------------------------------\r\n" +
                                            "! U1 SETBOLD 2  ! U1 X 0 " + row.ItemCode + "  ! U1 X 120 " + row.Description + "\r\n\r\n";
                                        }
                                        else
                                        {
                                            zppl = zppl + "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 1 ! U1 X 0 Customer ! U1 X 120 Name\r\n" +
                                           "! U1 X 0 -------  -------------------------------------------------------\r\n" +
                                           "! U1 SETBOLD 2  ! U1 X 0 " + row.CustomerCode + "  ! U1 X 120 " + row.Name + "\r\n\r\n";
                                        }

                                    }

                                    // Every group gets its own detail header. Item grouping lists
                                    // customers in the detail lines, and customer grouping lists
                                    // items.
                                    if (bItem)
                                    {
                                        zppl = zppl + "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 1 ! U1 X 0 RefNo ! U1 X 100 Customer ! U1 X 250 Name ! U1 X 450 ShipDate ! U1 X 600 Case ! U1 X 700 Each \r\n " +
                                                "! U1 SETBOLD 1 ! U1 X 0 ------- ---------- -------------- ----------- ------- -------\r\n";
                                    }
                                    else
                                    {
                                        zppl = zppl + "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 1 ! U1 X 0 RefNo ! U1 X 100 Item ! U1 X 250 Description ! U1 X 450 ShipDate ! U1 X 600 Case ! U1 X 700 Each \r\n " +
                                                "! U1 SETBOLD 1 ! U1 X 0 ------- ---------- -------------- ----------- ------- -------\r\n";
                                    }


                                    // Subtotals restart for each group, after the previous group's
                                    // totals have been printed.
                                    subTotalCases = 0;
                                    subTotalQty = 0;
                                }

                                if (bItem == true)
                                    pickTo = row.ItemCode;
                                else
                                    pickTo = row.CustomerCode;

                                // Case and each quantities are printed and summed separately, so a
                                // group's subtotal line shows two independent totals.
                                int mCases = 0;
                                int mEach = 0;
                                mCases = row.CaseOrdQty;
                                mEach =  row.OrdQty;

                                if (bItem)
                                {
                                    zppl = zppl + "! U1 X 0 " + Truncate(row.RefNo.ToString(), 10) + " ! U1 X 100 " + Truncate(row.CustomerCode.ToString(),28) + " ! U1 X 250 " + Truncate(row.Name,10) + " ! U1 X 450 " + Truncate(row.ShipDate, 10) + 
                                        " ! U1 X 600 " + Truncate(mCases.ToString(), 15) + " ! U1 X 700 " + Truncate(mEach.ToString(), 15) + "\r\n";
                                }
                                else
                                {
                                    zppl = zppl + "! U1 X 0 " + Truncate(row.RefNo.ToString(), 10) + " ! U1 X 100 " + Truncate(row.ItemCode.ToString(), 28) + " ! U1 X 250 " + Truncate(row.Description, 10) + " ! U1 X 450 " + Truncate(row.ShipDate, 10) +
                                        " ! U1 X 600 " + Truncate(mCases.ToString(), 15) + " ! U1 X 700 " + Truncate(mEach.ToString(), 15) + "\r\n";
                                }


                                subTotalCases = subTotalCases + mCases;
                                subTotalQty = subTotalQty + mEach;


                            } // for each 

  
                            // Closes the last group. With no rows, pickTo stays empty and only the
                            // title and date range are printed.
                            if (pickTo != "")
                            {
                                zppl = zppl + "\r\n\r\n ! U1 X 400 ! U1 SETSP 1 ! U1 SETBOLD 1 Total Qty: ! U1 SETSP 1 ! U1 X 600 " + Truncate(subTotalCases.ToString(), 10) + " ! U1 X 700 " + Truncate(subTotalQty.ToString(), 10) + "\r\n\r\n\r\n";
                            }
                            // The whole report goes out in one write, followed by blank lines that
                            // feed paper past the last total.
                            connection.Write(Encoding.UTF8.GetBytes(zppl));
                            connection.Write(Encoding.UTF8.GetBytes("    \r\n\r\n\r\n\r\n\r\n\r\n\r\n"));
                         }
                        connection.Close();
                        // printed is set only after the close succeeds; an exception anywhere
                        // earlier in the try leaves it false.
                        printed = true;
                        Log.Information("Open Order Report printed to {Printer}");
                    }
                    catch (Exception error)
                    {
                        // Closes the connection if it was created, logs the error with the MAC
                        // address, and shows an error alert; printed stays false.
                        connection?.Close();
                        Log.Error("There was an {@Error} printing to {Printer}", error, control[0].MacAddress);

                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav",
                             "Error", "There was an issue printing.",
                             ErrorOptions.TEXT);
                    }
                }
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav",
                       "Error", "Please set your Truck Code in Settings before printing.",
                       ErrorOptions.TEXT);
            }

            page.Content.IsEnabled = true;
            Shell.SetNavBarIsVisible(page, true);

            page.Content.IsEnabled = true;

            return printed;
        } // PrintOpenOrderRpt


        /// <summary>
        /// Prints the inventory status report. It uses the same printer checks, connection retries
        /// and line-print setup as the open-order report, but without grouping: one line per row,
        /// then a count of rows. Returns true only after all writes and the close succeed.
        /// </summary>
        [Obsolete]
    public static async Task<bool> PrintInventoryStatus(ContentPage page, object viewModel)
        {
            Shell.SetNavBarIsVisible(page, false);

            page.Content.IsEnabled = false;

            bool printed = false;
            List<Control> control = await App.ItemRepo.GetControlData();

            ColumnField oColumnField = new ColumnField();
            oColumnField.FieldList();

            // control[0] has the last successful print information
            if (control.Count > 0)
            {
                if (control[0].MacAddress == null || control[0].MacAddress == "")
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav",
                        "Error", "You are not connected to a printer.\n\nConnect to a printer by navigating to Settings --> Connect Printer, and try again.",
                        ErrorOptions.TEXT);
                }
                else
                {
                    Connection connection = null;
                    try
                    {
                        connection = DependencyService.Get<IConnectionManager>().GetBluetoothConnection(control[0].MacAddress);
                        connection.Close();

                        // Rows are printed in the order GetInventoryStatus returns them; no
                        // sorting or grouping happens here.
                        List<InventoryStatusDisplay> rows = await App.ItemRepo.GetInventoryStatus();

                        string sendData = control[0].logoZPL + "^XZ";
                        string zppl = "";
                        for (int x = 1; x <= 5; x++)
                        {
                            try
                            {
                                connection.Open();
                                break;
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }

                        connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                        connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));

                        zppl = zppl + "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 " + System.DateTime.Now.ToString("MM/dd/yyyy") +
                                "! U1 X 300 INVENTORY STATUS REPORT ! U1 X 650 " + DateTime.Now.ToString("hh:mm:ss:tt", CultureInfo.InvariantCulture) + "\r\n";


                        {
                            int subTotalEach = 0;

                            // A three-line column header is printed once, before any rows, with
                            // the second line carrying the "Cnt" and "Wgt" parts of the split
                            // headings.
                            zppl = zppl + "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 1 ! U1 X 0 Item ! U1 X 100 Description ! U1 X 450 Case ! U1 X 525 Std ! U1 X 585 Ttl Qoh ! U1 X 710 Ttl Wgt \r\n " +
                                "! U1 SETBOLD 1 ! U1 X 0                                    Cnt  Wgt                      \r\n" +
                                "! U1 SETBOLD 1 ! U1 X 0 ------ ------------------------- ----- ----- --------- ---------\r\n";


                            foreach (InventoryStatusDisplay row in rows)
                            {
                                // Each value passes through Truncate with a per-column width
                                // before being placed at its X position.
                                zppl = zppl + "! U1 X 0 " + Truncate(row.ItemCode.ToString(), 10) + " ! U1 X 100 " + Truncate(row.Description.ToString(), 28) + " ! U1 X 450 " + Truncate(row.CaseCnt.ToString(), 10) + " ! U1 X 550 " +
                                    Truncate(row.StdWgt.ToString(), 10) + " ! U1 X 650 " + Truncate(row.TotQoh.ToString(), 15) + " ! U1 X 750 " + Truncate(row.TotWgt.ToString(), 15) + "\r\n";
                                // subTotalEach counts rows, not quantities, and feeds the "Total
                                // Items" line; an empty result prints a total of 0.
                                subTotalEach++;
                            }

                            zppl = zppl + "\r\n\r\n ! U1 X 400 ! U1 SETSP 1 ! U1 SETBOLD 1 Total Items: ! U1 SETSP 1 ! U1 X 600 " + Truncate(subTotalEach.ToString(), 10) + "\r\n\r\n\r\n";
                        }
                        connection.Write(Encoding.UTF8.GetBytes(zppl));
                        connection.Write(Encoding.UTF8.GetBytes("    \r\n\r\n\r\n\r\n\r\n\r\n\r\n"));
                        connection.Close();
                        printed = true;
                        Log.Information("Inventory Status Report printed to {Printer}");
                    }
                    catch (Exception error)
                    {
                        connection?.Close();
                        Log.Error("There was an {@Error} printing to {Printer}", error, control[0].MacAddress);

                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav",
                             "Error", "There was an issue printing.",
                             ErrorOptions.TEXT);
                    }
                }
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav",
                       "Error", "Please set your Truck Code in Settings before printing.",
                       ErrorOptions.TEXT);
            }

            // Restores the navigation bar and content on every path that reaches this point,
            // including the handled error paths above.
            Shell.SetNavBarIsVisible(page, true);
            page.Content.IsEnabled = true;
            return printed;
        } // PrintInventoryStatus
    }
}
