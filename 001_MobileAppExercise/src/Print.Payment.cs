/*
 * Prints a payment receipt for one sales header on a Bluetooth printer, and holds helpers that
 * adjust or set truck inventory rows. Each PrintPayment overload locks the page and reads the
 * first control row for the printer address. It then loads the header, its payments, the customer
 * and the chain, and can send a ZPL logo. It then switches the printer to line-print mode and
 * writes the receipt text. On success it backs up the database, marks the header as printed,
 * broadcasts "RefreshTransactions", shows a success alert, unlocks the page and returns true. The
 * image overload also prints a caller-supplied image above a signature line; the other ends with a
 * larger thank-you block.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using MobileAppExercise;
using MobileAppExercise.Models;
using Serilog;
using Console = System.Console;

namespace MobileAppExercise
{
    public static partial class Print
    {
        /// <summary>
        /// Public mutable static, so one value defaulting to true is shared across all partial
        /// parts of Print and every caller for the life of the process.
        /// </summary>
        public static bool printCopy = true;
        /// <summary>
        /// Public mutable static counter starting at zero; like printCopy, it is shared
        /// process-wide rather than per print call.
        /// </summary>
        public static int msgCount = 0;

        /// <summary>
        /// Takes the header id, an image to print under the payment rows, and the page to lock
        /// while printing. It returns true only when the receipt was written and the backup
        /// finished. The DUPLICATE heading here follows the stored PrtFlag rather than a caller
        /// choice.
        /// </summary>
        async public static System.Threading.Tasks.Task<bool> PrintPayment(int slshdrId, Zebra.Sdk.Graphics.ZebraImageI img, ContentPage page, bool dup)
        {
            // Hides navigation and disables the page so the user cannot leave or tap again during
            // the print; both are restored at the end of the method.
            Xamarin.Forms.Shell.SetNavBarIsVisible(page, false);
            page.Content.IsEnabled = false;
            bool printed = false;
            // Only the first control row is read below; an empty list skips to the truck-code
            // message at the bottom.
            var control = await App.ItemRepo.GetControlData();

            if (control.Count > 0)
            {
                // Null and empty addresses are both treated as "no printer"; a whitespace-only
                // address passes and fails later at connect time.
                if (control[0].MacAddress == null || control[0].MacAddress == "")
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "You are not connected to a printer.\n\nConnect to a printer by navigating to Settings --> Connect Printer, and try again.", ErrorOptions.TEXT);
                }
                else
                {
                    // Declared outside the try so the outer catch can close it; it stays null if
                    // getting the Bluetooth connection throws.
                    Zebra.Sdk.Comm.Connection connection = null;
                    try
                    {
                        connection = DependencyService.Get<IConnectionManager>().GetBluetoothConnection(control[0].MacAddress);

                        //get slsHdrs
                        List<SlsHdrDisplay> slshdr = await App.ItemRepo.GetSlsHdrByIdAsync(slshdrId);
                        //get payments
                        List<SlsPay> lines = await App.ItemRepo.GetSlsPayBySlshdrId(slshdrId);
                        //get customer
                        List<Customers> customer = await App.ItemRepo.GetItemCustomerByIdAsync(slshdr[0].CustomerId);
                        //get chain
                        await App.ItemRepo.GetChainByChainId(customer[0].ChainId);
                        // Running sum of PayAmt across the loop below.
                        double ttl = 0;
                        // Appends the ZPL end-of-format command to the stored logo text; a null
                        // logoZPL concatenates as empty, leaving just "^XZ".
                        string hbl = control[0].logoZPL + "^XZ";

                        // Must be open before any of the setvar or logo writes that follow.
                        connection.Open();
                        // The printer is put into ZPL mode with continuous media before the logo
                        // is sent, since the logo is ZPL, not line-print text.
                        if (control[0].PrintLogo == true)
                        {
                            // Writes are sent one setvar per call, each terminated by CRLF, so the
                            // printer applies them in order before the logo arrives.
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"zpl\"\r\n"));
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"zpl\"\r\n"));
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"epl.media_type\" \"continuous\"\r\n"));
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"ezpl.media_type\" \"continuous\"\r\n"));
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"zpl.label_length\" \"280\"\r\n"));
                            // Sends the terminated logo format built above.
                            connection.Write(System.Text.Encoding.UTF8.GetBytes(hbl));
                        }
                        // Switches back to line-print mode whether or not a logo was sent, so the
                        // receipt text that follows is not read as ZPL.
                        connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                        // Pairs with the language switch above; both must precede the receipt
                        // text.
                        connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));
                        // The receipt is built as one string and written in a single call later,
                        // so a failure while building it sends no partial receipt.
                        string toPrint = "";
                        // PrtFlag is set to "Y" after a successful print further down, so the
                        // first print has no DUPLICATE heading and later reprints of the same
                        // header do.
                        if (slshdr[0].PrtFlag == "Y")
                            toPrint = "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 DUPLICATE\r\n" + DateTime.Now.ToString("MM/dd/yyyy") + "! U1 X 350 PAYMENT ! U1 X 650 " + DateTime.Now.ToString("hh:mm:ss:tt", System.Globalization.CultureInfo.InvariantCulture) + "\r\n";
                        else
                            toPrint = "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 " + DateTime.Now.ToString("MM/dd/yyyy") + "! U1 X 350 PAYMENT ! U1 X 650 " + DateTime.Now.ToString("hh:mm:ss:tt", System.Globalization.CultureInfo.InvariantCulture) + "\r\n";


                        // When this check on the control data passes, an extra tagline line is
                        // printed under the company name; otherwise the address follows the name
                        // directly.
                        if (IsBoarsHeadPurveyor(control))
                        {
                            toPrint = toPrint + "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + control[0].Name + "\r\n" +
                          "! U1 SETLP 7 0 20 ! U1 SETSP 0 An Authorized Local Purveyor of the Boar's Head Brand Products\r\n" + control[0].Address + "\r\n" + control[0].City + "," + control[0].State + " " + control[0].Zip + "\r\n" +
                          "Phone: " + control[0].Phone + "\r\n";
                        }
                        else
                        {
                            // Company name, address, city/state/zip and phone all come from the
                            // first control row, not from the customer.
                            toPrint = toPrint + "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + control[0].Name + "\r\n" +
                              "! U1 SETLP 7 0 20 ! U1 SETSP 0 " + control[0].Address + "\r\n" + control[0].City + "," + control[0].State + " " + control[0].Zip + "\r\n" +
                              "Phone: " + control[0].Phone + "\r\n";
                        }

                        // Order heading columns sit at X 0, 120, 270 and 400, and the data row
                        // underneath uses the same positions so values line up.
                        toPrint = toPrint + "! U1 SETSP 0 " +
                        "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Order ! U1 X 120 Date ! U1 X 270 Customer ! U1 X 400 Name\r\n" +
                        "! U1 SETMAG 0 0 ! U1 SETBOLD 1 ! U1 X 0 ---------------------------------------------------------------------\r\n" +
                        "! U1 SETMAG 1 1 ! U1 SETBOLD 0 ! U1 X 0 " + slshdr[0].RefNo + " ! U1 X 120 " + slshdr[0].ShipDate + " ! U1 X 270 " + customer[0].CustomerCode + "  ! U1 X 400 " + customer[0].Name +
                        "\r\n\r\n\r\n";

                        // Payment columns sit at X 0, 200, 400 and 600; each payment row in the
                        // loop uses the same four positions.
                        toPrint += "! U1 SETSP 0 ! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Pay Type ! U1 X 200 Check ! U1 X 400 Ref # ! U1 X 600 Amount \r\n";
                        // No line break follows the final settings, so the first payment row's
                        // text is appended directly after them.
                        toPrint += "! U1 SETMAG 0 0 ! U1 SETBOLD 1 ! U1 X 0 ---------------------------------------------------------------------\r\n" +
                        "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 0";

                        //one line for each payment
                        foreach (SlsPay line in lines)
                        {
                            // Defaults stay empty so a cash row prints a blank check column.
                            string ptype = "";
                            string pgnum = "";
                            // Only "C" means cash; any other value, including null, prints as
                            // CHECK with the check number.
                            if (line.PayType == "C")
                            {
                                ptype = "CASH";
                                pgnum = "";
                            }
                            else
                            {
                                ptype = "CHECK";
                                // The check number is converted to text only for non-cash rows.
                                pgnum = line.CheckNum.ToString();
                            }

                            string pdoc = "";
                            // Null DocNo becomes "" so the reference column prints blank.
                            if(line.DocNo != null)
                            {
                                pdoc = line.DocNo;
                            }

                            // Each field is cut to its column width. For example, DocNo "ABC1234"
                            // prints as "ABC12", and "CHECK" (5 chars) fits within 7 unchanged.
                            // PayAmt is formatted as currency in the current culture, so 12.5
                            // shows as "$12.50" under en-US.
                            toPrint += "! U1 X 0 " + Truncate(ptype, 7) + " ! U1 X 200 " + Truncate(pgnum, 24) + " ! U1 X 400 " + Truncate(pdoc,5) + " ! U1 X 600 " + Truncate(String.Format("{0:C2}",line.PayAmt),25) + "\r\n";
                            // The double sum takes every row's PayAmt; cash and check rows are
                            // added alike.
                            ttl = ttl + line.PayAmt;
                        }
                        // Errors from here on are logged with the header data, and the finally
                        // closes the link. Errors before this point go to the outer catch instead.
                        try
                        {
                            //restart connection
                            connection.Open();
                            // The whole receipt body goes out in one write after the connection is
                            // opened again.
                            connection.Write(System.Text.Encoding.UTF8.GetBytes(toPrint));

                            //reset to Zpl language
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"zpl\"\r\n"));
                            // The printer must be back in ZPL mode before the SDK printer object
                            // is created and the image is sent.
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"zpl\"\r\n"));
                            // The printer object wraps the same open connection, so the image
                            // travels over the link already in use.
                            var printer = Zebra.Sdk.Printer.ZebraPrinterFactory.GetInstance(connection);
                            // Sends a short ZPL format ahead of the image; it must come after the
                            // switch to ZPL above.
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("^XA^POI^LL120^XZ\r\n"));
                            // Places the caller's image at x 250, y 0, scaled to 450 by 140, as
                            // its own format (insideFormat false).
                            printer.PrintImage(img, 250, 0, 450, 140, false);
                            // The signature line and thank-you text are plain line-print text, so
                            // the language is switched back before they are written.
                            var Copy = "! U1 SETMAG 0 0 ! U1 SETSP 0 ! U1 SETLP 7 0 24 Signature: ________________________________________________________\r\n";
                            Copy += "! U1 SETLP 7 0 24 ! U1 SETMAG 0 0                                Thank you";
                            // Without this switch back to line print, the Copy text would be sent
                            // while the printer is still in ZPL mode.
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));
                            connection.Write(System.Text.Encoding.UTF8.GetBytes(Copy));
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("    \r\n\r\n\r\n\r\n\r\n\r\n\r\n")); //Added to feed printer so page isn't cut off

                            //Backup the database after printing
                            await Backup.DoBackup();

                            // Set only after the backup returns; if the backup throws, printed
                            // stays false and the flag is not updated.
                            printed = true;
                            // The @ on Payment makes Serilog log the header list's properties
                            // rather than its type name.
                            Log.Information("{@Payment} printed to {Printer}", slshdr, control[0].MacAddress);
                            // A positive count means at least one row was updated, and only then
                            // are listeners told to refresh. The next print of this header sees
                            // PrtFlag "Y" and prints DUPLICATE.
                            if (await App.ItemRepo.SetTransactionPrtFlag("Y", slshdrId, "P") > 0)
                            {
                                // Any page subscribed to "RefreshTransactions" reloads its list;
                                // the payload string is empty.
                                MessagingCenter.Send<object, string>(Application.Current, "RefreshTransactions", "");
                            }
                            await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeSuccess.wav", "Success", "Payment printed.", ErrorOptions.TEXT);
                        }
                        catch (Exception ex)
                        {
                            // Unlike the outer catch, this log includes the header list, since
                            // slshdr is loaded by this point.
                            Log.Error("There was an {@Error} printing {@Payment} to {Printer}", ex, slshdr, control[0].MacAddress);
                            await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "There was an issue printing.", ErrorOptions.TEXT);
                        }
                        finally
                        {
                            // Close is skipped when the link already dropped, so the finally does
                            // not act on a closed connection.
                            if (connection.Connected)
                                connection.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catch covers failures before the receipt is sent. These include the
                        // Open call above, the repository lookups, and an empty slshdr or customer
                        // list, where indexing [0] throws ArgumentOutOfRangeException. Such
                        // failures are logged without the header, and the connection is closed.
                        connection?.Close();
                        Log.Error("There was an {@Error} printing {@Payment} to {Printer}", ex, control[0].MacAddress);
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "There was an issue printing.", ErrorOptions.TEXT);
                    }


                }
            }
            else
            {
                // Reached when there are no control rows at all.
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "Please set your Truck Code in Settings before printing.", ErrorOptions.TEXT);
            }
            // Restores the page on every path that reaches here, success or handled failure.
            Xamarin.Forms.Shell.SetNavBarIsVisible(page, true);
            page.Content.IsEnabled = true;
            // False on every alert path: no control row, no address, or an exception in either
            // catch.
            return printed;
        }

        /// <summary>
        /// Same flow as the image overload with no image or signature line. The DUPLICATE heading
        /// comes from the dup argument rather than PrtFlag, and the receipt ends with a bold
        /// thank-you block.
        /// </summary>
        async public static System.Threading.Tasks.Task<bool> PrintPayment(int slshdrId, ContentPage page, bool dup)
        {
            Xamarin.Forms.Shell.SetNavBarIsVisible(page, false);
            page.Content.IsEnabled = false;
            bool printed = false;
            var control = await App.ItemRepo.GetControlData();

            if (control.Count > 0)
            {
                if (control[0].MacAddress == null || control[0].MacAddress == "")
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "You are not connected to a printer.\n\nConnect to a printer by navigating to Settings --> Connect Printer, and try again.", ErrorOptions.TEXT);
                }
                else
                {
                    Zebra.Sdk.Comm.Connection connection = null;
                    try
                    {
                        connection = DependencyService.Get<IConnectionManager>().GetBluetoothConnection(control[0].MacAddress);

                        //get slsHdrs
                        List<SlsHdrDisplay> slshdr = await App.ItemRepo.GetSlsHdrByIdAsync(slshdrId);
                        //get payments
                        List<SlsPay> lines = await App.ItemRepo.GetSlsPayBySlshdrId(slshdrId);
                        //get customer
                        List<Customers> customer = await App.ItemRepo.GetItemCustomerByIdAsync(slshdr[0].CustomerId);
                        //get chain
                        await App.ItemRepo.GetChainByChainId(customer[0].ChainId);
                        double ttl = 0;
                        string hbl = control[0].logoZPL + "^XZ";

                        connection.Open();
                        if (control[0].PrintLogo == true)
                        {
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"zpl\"\r\n"));
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"zpl\"\r\n"));
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"epl.media_type\" \"continuous\"\r\n"));
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"ezpl.media_type\" \"continuous\"\r\n"));
                            connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"zpl.label_length\" \"280\"\r\n"));
                            connection.Write(System.Text.Encoding.UTF8.GetBytes(hbl));
                        }
                        connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                        connection.Write(System.Text.Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));
                        string toPrint = "";
                        // The caller decides: dup true prints DUPLICATE under the journal
                        // settings, dup false prints the date line directly.
                        if (dup)
                            toPrint = "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 DUPLICATE\r\n" + DateTime.Now.ToString("MM/dd/yyyy") + "! U1 X 350 PAYMENT ! U1 X 650 " + DateTime.Now.ToString("hh:mm:ss:tt", System.Globalization.CultureInfo.InvariantCulture) + "\r\n";
                        else
                            toPrint = "! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 SETLP 7 0 30 ! U1 SETBOLD 1 " + DateTime.Now.ToString("MM/dd/yyyy") + "! U1 X 350 PAYMENT ! U1 X 650 " + DateTime.Now.ToString("hh:mm:ss:tt", System.Globalization.CultureInfo.InvariantCulture) + "\r\n";


                        if (IsBoarsHeadPurveyor(control))
                        {
                            toPrint = toPrint + "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + control[0].Name + "\r\n" +
                          "! U1 SETLP 7 0 20 ! U1 SETSP 0 An Authorized Local Purveyor of the Boar's Head Brand Products\r\n" + control[0].Address + "\r\n" + control[0].City + "," + control[0].State + " " + control[0].Zip + "\r\n" +
                          "Phone: " + control[0].Phone + "\r\n";
                        }
                        else
                        {
                            toPrint = toPrint + "! U1 SETLP 7 2 40 ! U1 SETSP 1 " + control[0].Name + "\r\n" +
                              "! U1 SETLP 7 0 20 ! U1 SETSP 0 " + control[0].Address + "\r\n" + control[0].City + "," + control[0].State + " " + control[0].Zip + "\r\n" +
                              "Phone: " + control[0].Phone + "\r\n";
                        }

                        toPrint = toPrint + "! U1 SETSP 0 " +
                        "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Order ! U1 X 120 Date ! U1 X 270 Customer ! U1 X 400 Name\r\n" +
                        "! U1 SETMAG 0 0 ! U1 SETBOLD 1 ! U1 X 0 ---------------------------------------------------------------------\r\n" +
                        "! U1 SETMAG 1 1 ! U1 SETBOLD 0 ! U1 X 0 " + slshdr[0].RefNo + " ! U1 X 120 " + slshdr[0].ShipDate + " ! U1 X 270 " + customer[0].CustomerCode + "  ! U1 X 400 " + customer[0].Name +
                        "\r\n\r\n\r\n";

                        toPrint += "! U1 SETSP 0 ! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Pay Type ! U1 X 200 Check ! U1 X 400 Ref # ! U1 X 600 Amount \r\n";
                        toPrint += "! U1 SETMAG 0 0 ! U1 SETBOLD 1 ! U1 X 0 ---------------------------------------------------------------------\r\n" +
                        "! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 0";

                        //one line for each payment
                        foreach (SlsPay line in lines)
                        {
                            string ptype = "";
                            string pgnum = "";
                            if (line.PayType == "C")
                            {
                                ptype = "CASH";
                                pgnum = "";
                            }
                            else
                            {
                                ptype = "CHECK";
                                pgnum = line.CheckNum.ToString();
                            }

                            string pdoc = "";
                            if (line.DocNo != null)
                            {
                                pdoc = line.DocNo;
                            }

                            toPrint += "! U1 X 0 " + Truncate(ptype, 7) + " ! U1 X 200 " + Truncate(pgnum, 24) + " ! U1 X 400 " + Truncate(pdoc, 5) + " ! U1 X 600 " + Truncate(String.Format("{0:C2}", line.PayAmt), 25) + "\r\n";
                            ttl = ttl + line.PayAmt;
                        }

                        // Two blank lines separate the last payment row from the thank-you block.
                        toPrint += "\r\n\r\n";
                        try
                        {
                            //restart connection
                            connection.Open();
                            connection.Write(System.Text.Encoding.UTF8.GetBytes(toPrint));
                            // Enlarged bold thank-you line, followed by blank lines that feed
                            // paper past the tear edge.
                            var thankYou = "\r\n! U1 SETLP 7 0 24 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 \r\n                               Thank you \r\n\r\n\r\n    \r\n\r\n\r\n";
                            connection.Write(System.Text.Encoding.UTF8.GetBytes(thankYou));
                            //Backup the database after printing
                            await Backup.DoBackup();

                            printed = true;
                            Log.Information("{@Payment} printed to {Printer}", slshdr, control[0].MacAddress);
                            // The print flag is set only after the backup, matching the image
                            // overload.
                            if (await App.ItemRepo.SetTransactionPrtFlag("Y", slshdrId,"P") > 0)
                            {
                                MessagingCenter.Send<object, string>(Application.Current, "RefreshTransactions", "");
                            }
                            await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeSuccess.wav", "Success", "Payment printed.", ErrorOptions.TEXT);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("There was an {@Error} printing {@Payment} to {Printer}", ex, slshdr, control[0].MacAddress);
                            await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "There was an issue printing.", ErrorOptions.TEXT);
                        }
                        finally
                        {
                            // The same guarded close as the image overload.
                            if (connection.Connected)
                                connection.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The null-conditional is needed because the connection is null when
                        // GetBluetoothConnection itself threw.
                        connection?.Close();
                        Log.Error("There was an {@Error} printing {@Payment} to {Printer}", ex, control[0].MacAddress);
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "There was an issue printing.", ErrorOptions.TEXT);
                    }


                }
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "Please set your Truck Code in Settings before printing.", ErrorOptions.TEXT);
            }
            Xamarin.Forms.Shell.SetNavBarIsVisible(page, true);
            page.Content.IsEnabled = true;
            return printed;
        }

        /// <summary>
        /// This method updates the inventory on the truck that printed the invoice, because its removed from the truck.
        /// </summary>
        async private static System.Threading.Tasks.Task UpdateInventory(List<Control> control, List<TruckItem> truckItems, int itemId, string itemCode, int qty, double weight, bool add)
        {
            //if add is true, than we actually want to add the qty back into the truck
            if (truckItems.Count > 0)
            {
                //update the qty and weight
                if (add)
                {
                    // Adjusts the stored totals of the first row in truckItems. For example,
                    // totQoh 10 with qty 3 becomes 13 when add is true, or 7 when it is false;
                    // weight moves the same way.
                    await App.ItemRepo.UpdateTruckItem(itemId, truckItems[0].totQoh + qty, truckItems[0].totWeight + weight);
                }
                else
                {
                    //in this case, we adjust the count and weights by the qty to be dropped
                    await App.ItemRepo.UpdateTruckItem(itemId, truckItems[0].totQoh - qty, truckItems[0].totWeight - weight);
                }
            }
            else
            {
                //insert a new record
                TruckItem item = new TruckItem();
                //set the Truck_RTE_WHSE_ID and truckCode
                item.itemId = itemId;
                // Control data is read only on this insert path, so control must have at least one
                // row whenever truckItems is empty.
                item.itemCode = itemCode;
                item.truckId = control[0].TruckRteWhseId;
                item.truckCode = control[0].TruckCode;
                // A new row starts from zero, so a removal without a prior row stores negatives.
                // For example, qty 3 with add false gives totQoh -3.
                if (add)
                {
                    //set the total qoh
                    item.totQoh = qty;
                    //set the total weight
                    item.totWeight = 0 + weight;
                }
                else
                {
                    //set the total qoh
                    item.totQoh = 0 - qty;
                    //set the total weight
                    item.totWeight = 0 - weight;
                }
                // Inserts the new row for this item and truck.
                await App.ItemRepo.InsertTruckItemsAsync(item);
            }
        }

        /// <summary>
        /// This method updates the physical count of inventory on the truck.
        /// </summary>
        async private static System.Threading.Tasks.Task UpdatePhysicalInventory(List<Control> control, List<TruckItem> truckItems, int itemId, string itemCode, int qty, double weight)
        {
            // Sets absolute values instead of adjusting them. For example, a stored totQoh of 7
            // with qty 12 becomes 12, not 19.
            if (truckItems.Count > 0)
            {
                //update the qty and weight
                await App.ItemRepo.UpdateTruckItem(itemId, qty, weight);
            }
            else
            {
                //insert a new record
                TruckItem item = new TruckItem();
                //set the Truck_RTE_WHSE_ID and truckCode
                item.itemId = itemId;
                // Like UpdateInventory, only the insert path reads control[0], so control must be
                // non-empty when no truck row exists.
                item.itemCode = itemCode;
                item.truckId = control[0].TruckRteWhseId;
                item.truckCode = control[0].TruckCode;
                // The counted quantity and weight are stored as the starting totals.
                item.totQoh = qty;
                item.totWeight = weight;
                // Inserts the new counted row for this item and truck.
                await App.ItemRepo.InsertTruckItemsAsync(item);
            }
        }

        /// <summary>
        /// Cuts a string to at most maxLength characters from the left; every receipt column above
        /// passes through it.
        /// </summary>
        private static string Truncate(string value, int maxLength)
        {
            // Null and empty pass through unchanged, so callers must not pass null where a string
            // is required later.
            if (string.IsNullOrEmpty(value)) return value;
            // Strings at or under the limit are returned as-is. For example, "ABC1234" with
            // maxLength 5 gives "ABC12".
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }

}
