/*
 * Prints a CPCL journal of the pending inventory transactions to the Bluetooth printer stored in
 * the first control row, then offers to post them. The rows are sorted by the orderBy choice and
 * printed under one section, picked from the first row's Type, with a running total of units. Only
 * after a successful print and the user's confirmation is each transaction applied to the truck
 * stock through UpdateInventory or UpdatePhysicalInventory and then marked posted. While this
 * runs, the page is disabled and its nav bar hidden, and both are restored before returning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using Serilog;
using Xamarin.Forms;
using Zebra.Sdk.Comm;

namespace MobileAppExercise
{
    public static partial class Print
    {
        public static async Task<bool> PrintInventoryTransaction(ContentPage page, object viewModel, string orderBy)
        {
            // Any view model that is not an InventoryLandingPageViewModel is cast to
            // InventoryViewModel, so any other type throws InvalidCastException here, before the
            // page is disabled.
            if (viewModel.GetType() == typeof(InventoryLandingPageViewModel))
            {
                ((InventoryLandingPageViewModel)viewModel).Status = "Printing...";
            }
            else
            {
                ((InventoryViewModel)viewModel).Status = "Printing...";
            }
            // The nav bar is hidden and the content disabled so the user cannot leave or start a
            // second print while the connection is in use.
            Shell.SetNavBarIsVisible(page, false);
            page.Content.IsEnabled = false;
            bool printed = false;
            // With no control row there is no truck setup, so the user is told to set the Truck
            // Code instead.
            List<Control> control = await App.ItemRepo.GetControlData();
            if (control.Count > 0)
            {
                // Null and empty MAC addresses are both treated as not connected.
                if (control[0].MacAddress == null || control[0].MacAddress == "")
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "You are not connected to a printer.\n\nConnect to a printer by navigating to Settings --> Connect Printer, and try again.");
                }
                else
                {
                    // This outer catch covers failures outside the send block. These include
                    // getting the connection, the repository reads, and an empty item list, where
                    // itemList[0] throws ArgumentOutOfRangeException. Such errors are logged
                    // without the inventory rows.
                    try
                    {
                        Connection connection = DependencyService.Get<IConnectionManager>().GetBluetoothConnection(control[0].MacAddress);

                        // The header is built as line-print text. The date uses the current
                        // culture, while the time is formatted with the invariant culture so AM/PM
                        // stays stable.
                        string cpcl = @"! UTILITIES JOURNAL SETFF 50 5 PRINT ! UTILITIES JOURNAL SETFF 50 5 PRINT ! U1 SETMAG 0 0 ! U1 X 0 ! U1 SETLP 5 0 24 " + DateTime.Now.ToString("MM/dd/yyyy") + " ! U1 X 230 Inventory Transaction Journal ! U1 X 650 " + DateTime.Now.ToString("hh:mm:ss:tt", CultureInfo.InvariantCulture) + "\r\nTruck #: " + control[0].TruckCode + " ! U1 X 230 LP #: " + control[0].CustCode + "\r\n";

                        // totalQty counts units. For each row it adds cases times the item's case
                        // count plus the loose units.
                        List<InvTrxDisplay> inventory = await App.ItemRepo.GetAllInventoryDisplay();
                        int totalQty = 0;
                        if (inventory.Count > 0)
                        {
                            List<InvTrxDisplay> inventoryList;
                            // Any orderBy value other than "Category" sorts by item code first.
                            if (orderBy == "Category")
                            {
                                inventoryList = inventory.OrderBy(x => x.Category).ThenBy(x => x.ItemCode).ToList();
                            }
                            else
                            {
                                inventoryList = inventory.OrderBy(x => x.ItemCode).ThenBy(x => x.Category).ToList();
                            }

                            // The section is chosen from the first row of the unsorted list only.
                            // Every row in inventoryList is then printed under that section
                            // whatever its own Type.
                            if (inventory[0].Type == "A") //adjustments
                            {
                                cpcl += "\r\nAdjustments\r\n! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Item ! U1 X 80 Description ! U1 X 400 Trx Date ! U1 X 520 Case ! U1 X 580 Each ! U1 X 650 Total ! U1 X 730 Weight ! U1 SETMAG 0 0 ! U1 SETBOLD 1 \r\n! U1 X 0 ---------------------------------------------------------------------\r\n! U1 SETMAG 1 1 ! U1 SETBOLD 0 ";
                                foreach (InvTrxDisplay invTrx in inventoryList)
                                {
                                    List<Items> itemList = await App.ItemRepo.GetItemByItemIdAsync(invTrx.ItemId);
                                    // With CaseCnt 12, CaseQty 2 and Qty 3, the Total column shows
                                    // 12*2+3 = 27.
                                    double qty = itemList[0].CaseCnt * invTrx.CaseQty + invTrx.Qty;
                                    // Each field is capped to fit its column. A 60-character
                                    // description prints its first 50 characters, and a weight of
                                    // 3.456 prints as "3.46".
                                    cpcl += @"! U1 X 0 " + Truncate(invTrx.ItemCode, 10) + @" ! U1 X 80 " + Truncate(invTrx.Description, 50) + @" ! U1 X 400 " + Truncate(invTrx.TrxDate, 10) + @" ! U1 X 520 " + Truncate(invTrx.CaseQty.ToString(), 10) + @" ! U1 X 580 " + Truncate(invTrx.Qty.ToString(), 10) + @" ! U1 X 650 " + Truncate(qty.ToString(), 15) + @" ! U1 X 730 " + Truncate(string.Format("{0:0.00}", invTrx.Weight), 15) + "\r\n";
                                    totalQty += itemList[0].CaseCnt * invTrx.CaseQty + invTrx.Qty;
                                }
                            }
                            else if (inventory[0].Type == "P") //physical adjustments
                            {
                                // Physical counts print with the same heading and columns as
                                // adjustments.
                                cpcl += "\r\nAdjustments\r\n! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2 ! U1 X 0 Item ! U1 X 80 Description ! U1 X 400 Trx Date ! U1 X 520 Case ! U1 X 580 Each ! U1 X 650 Total ! U1 X 730 Weight ! U1 SETMAG 0 0 ! U1 SETBOLD 1 \r\n! U1 X 0 ---------------------------------------------------------------------\r\n! U1 SETMAG 1 1 ! U1 SETBOLD 0 ";
                                foreach (InvTrxDisplay invTrx in inventoryList)
                                {
                                    List<Items> itemList = await App.ItemRepo.GetItemByItemIdAsync(invTrx.ItemId);
                                    double qty = itemList[0].CaseCnt * invTrx.CaseQty + invTrx.Qty;
                                    cpcl += @"! U1 X 0 " + Truncate(invTrx.ItemCode, 10) + @" ! U1 X 80 " + Truncate(invTrx.Description, 50) + @" ! U1 X 400 " + Truncate(invTrx.TrxDate, 10) + @" ! U1 X 520 " + Truncate(invTrx.CaseQty.ToString(), 10) + @" ! U1 X 580 " + Truncate(invTrx.Qty.ToString(), 10) + @" ! U1 X 650 " + Truncate(qty.ToString(), 15) + @" ! U1 X 730 " + Truncate(string.Format("{0:0.00}", invTrx.Weight), 15) + "\r\n";
                                    totalQty += itemList[0].CaseCnt * invTrx.CaseQty + invTrx.Qty;
                                }
                            }
                            else
                            {
                                cpcl += "\r\n! U1 SETLP 5 0 24 Receive\r\n! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 2  ! U1 X 0 Item ! U1 X 80 Description ! U1 X 400 Trx Date ! U1 X 500 Case ! U1 X 560 Each ! U1 X 630 Total ! U1 X 730 Weight ! U1 SETMAG 0 0 ! U1 SETBOLD 1 \r\n! U1 X 0 ---------------------------------------------------------------------\r\n! U1 SETMAG 1 1 ! U1 SETBOLD 0 ";
                                //group by delivery #
                                List<List<InvTrxDisplay>> groupedInventoryList = (from u in inventory
                                                                             group u by u.InvoiceRef into grp
                                                                             select grp.ToList()).ToList();

                                for (int i = 0; i < groupedInventoryList.Count; i++)
                                {
                                    // The delivery heading is printed only when the group's first
                                    // row is a receive.
                                    if (groupedInventoryList[i][0].Type == "R")
                                    {
                                        cpcl += "\r\n ! U1 X 0 ! U1 SETLP 7 0 15 ! U1 SETMAG 1 1 ! U1 SETBOLD 0 Delivery Number: " + groupedInventoryList[i][0].InvoiceRef + "\r\n\r\n";
                                    }
                                    for (int j = 0; j < groupedInventoryList[i].Count; j++)
                                    {
                                        // The group is sorted by orderBy before row j is read, so
                                        // rows print in sorted order within each delivery.
                                        if (orderBy == "Category")
                                        {
                                            groupedInventoryList[i] = groupedInventoryList[i].OrderBy(x => x.Category).ThenBy(x => x.ItemCode).ToList();
                                        }
                                        else
                                        {
                                            groupedInventoryList[i] = groupedInventoryList[i].OrderBy(x => x.ItemCode).ThenBy(x => x.Category).ToList();
                                        }
                                        // In this section only rows of Type "R" are printed and
                                        // added to totalQty. Rows of other types are skipped.
                                        if (groupedInventoryList[i][j].Type == "R")
                                        {
                                            List<Items> itemList = await App.ItemRepo.GetItemByItemIdAsync(groupedInventoryList[i][j].ItemId);
                                            double qty = itemList[0].CaseCnt * groupedInventoryList[i][j].CaseQty + groupedInventoryList[i][j].Qty;

                                            cpcl += @"! U1 SETBOLD 0 ! U1 X 0 " + Truncate(groupedInventoryList[i][j].ItemCode, 10) + @" ! U1 X 80 " + Truncate(groupedInventoryList[i][j].Description, 50) + @" ! U1 X 400 " + Truncate(groupedInventoryList[i][j].TrxDate, 10) + @" ! U1 X 520 " + Truncate(groupedInventoryList[i][j].CaseQty.ToString(), 10) + @" ! U1 X 580 " + Truncate(groupedInventoryList[i][j].Qty.ToString(), 10) + @" ! U1 X 650 " + Truncate(qty.ToString(), 15) + @" ! U1 X 730 " + Truncate(string.Format("{0:0.00}", groupedInventoryList[i][j].Weight), 15) + "\r\n";
                                            totalQty += itemList[0].CaseCnt * groupedInventoryList[i][j].CaseQty + groupedInventoryList[i][j].Qty;
                                        }
                                    }
                                }
                            }
                        }

                        // Transactions Printed is inventory.Count, which counts every row
                        // returned, including rows the receive section skipped. The trailing blank
                        // lines feed paper past the tear edge.
                        cpcl += "\r\n\r\n ! U1 X 0 ! U1 SETBOLD 1 Transactions Printed:     ! U1 SETSP 0 " + inventory.Count + " ! U1 X 400 Total Qty:     " + totalQty + "\r\n\r\n\r\n    \r\n\r\n\r\n\r\n\r\n\r\n";

                        try
                        {
                            connection.Open();
                            // The printer must be switched to line_print/CPCL before the text is
                            // written, because the "! U1" commands in cpcl are read in that mode.
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.languages\" \"line_print\"\r\n"));
                            connection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"device.pnp_option\" \"cpcl\"\r\n"));

                            connection.Write(Encoding.UTF8.GetBytes(cpcl));
                            connection.Write(Encoding.UTF8.GetBytes("    \r\n\r\n\r\n\r\n\r\n\r\n\r\n"));
                            // The backup runs before printed is set. If it fails, the catch below
                            // runs and the method returns false even though the journal may
                            // already be on paper.
                            await Backup.DoBackup();
                            printed = true;
                            Log.Information("{@InventoryTransaction} printed to {Printer}", inventory, control[0].MacAddress);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("There was an {@Error} printing {@InventoryTransaction} to {Printer}", ex, inventory, control[0].MacAddress);
                            await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an issue printing.");
                        }
                        finally
                        {

                            // The connection is closed only if it is open, since a failed Open
                            // leaves it disconnected.
                            if (connection.Connected)
                            {
                                connection.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("There was an {@Error} printing {@InventoryTransaction} to {Printer}", ex, control[0].MacAddress);
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an issue printing.");
                    }
                }
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "Please set your Truck Code in Settings before printing.");
            }
            // The content is re-enabled before the post prompt, but the nav bar stays hidden until
            // the end.
            page.Content.IsEnabled = true;

            if (printed) //post
            {
                // The user's answer to this prompt decides whether the transactions are posted.
                // Answering no leaves them unposted, and the method still returns true.
                if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Attention", "Post inventory transactions?", 2))
                {
                    if (viewModel.GetType() == typeof(InventoryLandingPageViewModel))
                    {
                        ((InventoryLandingPageViewModel)viewModel).Status = "Posting...";
                    }
                    else
                    {
                        ((InventoryViewModel)viewModel).Status = "Posting...";
                    }
                    // The list is read again from the repository rather than reusing the printed
                    // one.
                    List<InvTrxDisplay> inventoryDisplayList = await App.ItemRepo.GetAllInventoryDisplay();
                    foreach (InvTrxDisplay invTrx in inventoryDisplayList)
                    {
                        List<Items> itemList = await App.ItemRepo.GetItemByItemIdAsync(invTrx.ItemId);
                        List<TruckItem> truckItemList = await App.ItemRepo.GetTruckItemData(invTrx.ItemId);
                        // This uses the same unit formula as the printout, so a row with CaseCnt
                        // 12, CaseQty 2 and Qty 3 applies 27 units.
                        int qty = invTrx.CaseQty * itemList[0].CaseCnt + invTrx.Qty;

                        // Physical counts overwrite the truck's quantity and weight with the
                        // counted values. Every other type, adjustments and receives alike, is
                        // added to the stock through UpdateInventory with add set to true.
                        if (invTrx.Type == "P")
                        {
                            await UpdatePhysicalInventory(control, truckItemList, invTrx.ItemId, invTrx.ItemCode, qty, invTrx.Weight);
                        }
                        else
                        {
                            await UpdateInventory(control, truckItemList, invTrx.ItemId, invTrx.ItemCode, qty, invTrx.Weight, true);
                        }

                        // Each row is marked posted right after its stock update. Exceptions in
                        // this loop are not caught here, so rows already handled stay posted and
                        // the exception propagates to the caller.
                        await App.ItemRepo.PostInventory(invTrx.InvTrxId);
                    }
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Your transaction(s) have been posted.");
                }
            }
            // Both UI changes are undone on every path that reaches here, including failed prints
            // and declined posting.
            Shell.SetNavBarIsVisible(page, true);
            page.Content.IsEnabled = true;
            return printed;
        }
    }
}
