/*
 * Looks up a delivery file on an SFTP server and books its CSV rows as inventory transactions.
 * DockInterface calls Process(true) on the parent view model, sets its status and closes the
 * popup, then connects using the stored host and port. It scans /downloads/ for the file named
 * after the customer code, padding and DeliveryNum. Each row is matched to a local item by code,
 * and a matched row gets a transaction whose quantity, weight and cost come from the row's units
 * and the item's catch type; it also updates the item's last cost. Finally the parent is reset,
 * and the app either navigates to the inventory page or shows an alert.
 */
using MobileAppExercise.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Renci.SshNet;
using Serilog;
using CsvHelper;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    public class DeliveryNumberPopupViewModel : BaseViewModel
    {
        /// <summary>
        /// Parent view model whose Process and Status carry the progress and the result of the
        /// import, since this popup is closed before the work begins.
        /// </summary>
        private InventoryLandingPageViewModel viewModel;

        #region Constructor
        public DeliveryNumberPopupViewModel(InventoryLandingPageViewModel viewModel)
        {
            this.viewModel = viewModel;

            CancelCommand = new Command(_ =>
            {
                Cancel();
            });

            DockInterfaceCommand = new Command(_ =>
            {
                DockInterface();
            });
        }
        #endregion

        #region Commands
        public ICommand CancelCommand { get; }
        private async void Cancel()
        {
            await PopupNavigation.Instance.PopAsync();
        }

        public ICommand DockInterfaceCommand { get; }
        /// <summary>
        /// Nothing is awaited until after the popup is closed. Every step from connecting to the
        /// last insert sits inside the try, so any failure ends at the same error alert.
        /// </summary>
        public async void DockInterface()
        {
            // Status is set and the popup popped before the download starts, so the progress shows
            // on the parent page and not on the popup.
            viewModel.Process(true);
            viewModel.Status = "Processing...";
            await PopupNavigation.Instance.PopAsync();
            // Collects every parsed row, including rows whose item code has no local match. Its
            // count alone decides between navigating and the "not found" alert at the end.
            var ftpFiles = new List<FtpFile>();

            // Host and port are settings that default to the company's SFTP server.
            var sftpHost = Application.Current.Properties.ContainsKey("sftpHost") ? Application.Current.Properties["sftpHost"].ToString() : "files.example";
            // A missing key falls back to port 22. A stored value is run through Convert.ToInt32,
            // so it may be held as a string or as a number.
            var sftpPort = Application.Current.Properties.ContainsKey("sftpPort") ? Convert.ToInt32(Application.Current.Properties["sftpPort"]) : 22;
            // Offers the server both password and private-key authentication for the same user.
            var connectionInfo = new ConnectionInfo(sftpHost, sftpPort, "svc_sync",
                    new PasswordAuthenticationMethod("svc_sync", "PASSWORD_PLACEHOLDER"), 
                    new PrivateKeyAuthenticationMethod("rsa.key")
                );

            try
            {
            using (SftpClient sftpClient = new SftpClient(connectionInfo))
            {
                // The server's host key is kept at the first connection; a later connection goes
                // on only when the server shows the same key.
                sftpClient.HostKeyReceived += (sender, e) =>
                {
                    if (!Application.Current.Properties.ContainsKey("sftpHostKey"))
                    {
                        Application.Current.Properties["sftpHostKey"] = e.FingerPrintSHA256;
                    }
                    e.CanTrust = Application.Current.Properties["sftpHostKey"].ToString() == e.FingerPrintSHA256;
                };
                // Connect raises HostKeyReceived. When the handler sets CanTrust to false, SSH.NET
                // refuses the connection and throws, which the catch below reports.
                sftpClient.Connect();

                var files = sftpClient.ListDirectory("/downloads/");

                // Control data is read once, and only its first entry is used. An empty result
                // throws on control[0] inside the loop, which the catch handles.
                var control = await App.ItemRepo.GetControlData();

                foreach (var file in files)
                {
                    var padding = "";

                    // Pads the customer code to six characters before the delivery number. For
                    // example, CustCode "ABCD" with DeliveryNum "1234" matches only a file named
                    // "ABCDxx1234". Codes of any other length get no padding.
                    switch (control[0].CustCode.Length)
                    {
                        case 3:
                            padding = "xxx";
                            break;
                        case 4:
                            padding = "xx";
                            break;
                        case 5:
                            padding = "x";
                            break;
                    }

                    // This is an exact, case-sensitive comparison against the bare file name.
                    if (file.Name == control[0].CustCode + padding + DeliveryNum)
                    {
                        // Reads the whole remote file into one string so the preamble can be cut
                        // off before parsing.
                        var allLines = new StreamReader(sftpClient.OpenRead(file.FullName)).ReadToEnd();
                        // Drops everything before the first "ITEM" so the CSV header starts there.
                        // If the file has no "ITEM", IndexOf returns -1 and Substring throws, which
                        // the catch below reports.
                        var parsedLines = allLines.Substring(allLines.IndexOf("ITEM"));

                        using (var reader = new CsvReader(new StringReader(parsedLines), CultureInfo.InvariantCulture))
                        {
                            // CsvHelper needs a row to be read before ReadHeader can take the
                            // column names from it. That first row is the line beginning with
                            // "ITEM".
                            reader.Read();
                            reader.ReadHeader();
                            while (reader.Read())
                            {
                                var ftpFile = new FtpFile();
                                ftpFile.ITEM = reader.GetField("ITEM");
                                // The typed GetField calls throw on a value that does not convert.
                                // Each earlier row's transaction has already been inserted by
                                // then, so those rows stay booked when the catch fires.
                                ftpFile.QTY = reader.GetField<int>("QTY");
                                ftpFile.UM = reader.GetField("UM");
                                ftpFile.CW = reader.GetField("CW");
                                ftpFile.NW = reader.GetField("NW");
                                ftpFile.WD = reader.GetField<double>("WD");
                                ftpFile.BW = reader.GetField("BW");
                                ftpFile.PRICE = reader.GetField<double>("PRICE");
                                ftpFile.PUM = reader.GetField("PUM");
                                ftpFile.PACK = reader.GetField<int>("PACK");

                                // The row is added before the item lookup, so an unknown item code
                                // still counts toward navigating to the inventory page.
                                ftpFiles.Add(ftpFile);

                                // When no local item has this code, the row is skipped silently
                                // and no transaction is written.
                                var item = await App.ItemRepo.GetItemByItemCodeAsync(ftpFile.ITEM);

                                if (item.Count > 0)
                                {
                                    var truckItems = await App.ItemRepo.GetTruckItemData(item[0].ItemId);
                                    var itx = truckItems.Count;
                                    var invTrx = new InvTrx();

                                    // DeliveryNum must parse as an Int32 here, or Convert throws
                                    // FormatException, which the catch below reports.
                                    invTrx.InvoiceRef = Convert.ToInt32(DeliveryNum);
                                    invTrx.TruckRteWhseId = control[0].TruckRteWhseId;
                                    invTrx.ItemId = item[0].ItemId;
                                    invTrx.TrxDate = DateTime.Now.ToString("yyyy-MM-dd");
                                    invTrx.Type = "R";

                                    if (ftpFile.UM == "CS")
                                    {
                                        // A case quantity is turned into units. For example, QTY 3
                                        // with CaseCnt 12 gives Qty 36. Any other UM keeps QTY as
                                        // it is.
                                        invTrx.Qty = ftpFile.QTY * item[0].CaseCnt;
                                    }
                                    else
                                    {
                                        invTrx.Qty = ftpFile.QTY;
                                    }

                                    double bw;

                                    try
                                    {
                                        // BW is parsed with a dot as the decimal point, as the file
                                        // writes it; any parse failure books a weight of 0.
                                        bw = Convert.ToDouble(ftpFile.BW, CultureInfo.InvariantCulture);
                                    }
                                    catch
                                    {
                                        bw = 0;
                                    }

                                    // Only rows with CW "S" or "Y" carry the parsed weight. All
                                    // other rows get weight 0, even when BW holds a number.
                                    if (ftpFile.CW == "S" || ftpFile.CW == "Y")
                                    {
                                        invTrx.Weight = bw;
                                    }
                                    else
                                    {
                                        invTrx.Weight = 0;
                                    }

                                    invTrx.Posted = 48;

                                    // For these rows, PRICE is read according to the item's catch
                                    // type. Catch "C" or "S" takes PRICE as it is. Catch "E" with
                                    // CaseCnt 5 and StdWgt 2 gives PRICE × 2. Catch "E" with
                                    // CaseCnt 1, or any other catch type, gives PRICE × StdWgt ×
                                    // CaseCnt.
                                    if (ftpFile.CW == "Y" || ftpFile.CW == "S")
                                    {
                                        if (item[0].Catch == "C" || item[0].Catch == "S")
                                        {
                                            invTrx.Cost = ftpFile.PRICE;
                                        }
                                        else if (item[0].Catch == "E" && item[0].CaseCnt > 1)
                                        {
                                            invTrx.Cost = ftpFile.PRICE * item[0].StdWgt;
                                        }
                                        else
                                        {
                                            invTrx.Cost = ftpFile.PRICE * item[0].StdWgt * item[0].CaseCnt;
                                        }
                                    }
                                    else
                                    {
                                        // Only PUM "EA" is handled in this branch. Any other PUM,
                                        // or PUM "EA" with a UM other than "CS" or "EA", leaves
                                        // Cost as the new InvTrx held it.
                                        if (ftpFile.PUM == "EA" && ftpFile.UM == "CS")
                                        {
                                            if (item[0].Catch == "C" || item[0].Catch == "S")
                                            {
                                                // Spreads a case price over the case's total weight.
                                                // For example, PRICE 24, StdWgt 2 and CaseCnt 6 give
                                                // 24 / 12 = 2.00.
                                                invTrx.Cost = ftpFile.PRICE / (item[0].StdWgt * item[0].CaseCnt);
                                            }
                                            else if (item[0].Catch == "E" && item[0].CaseCnt > 1)
                                            {
                                                invTrx.Cost = ftpFile.PRICE / item[0].CaseCnt;
                                            }
                                            else if (item[0].Catch == "E" && item[0].CaseCnt == 1)
                                            {
                                                invTrx.Cost = ftpFile.PRICE;
                                            }
                                        }
                                        else if (ftpFile.PUM == "EA" && ftpFile.UM == "EA")
                                        {
                                            if (item[0].Catch == "C" || item[0].Catch == "S")
                                            {
                                                invTrx.Cost = ftpFile.PRICE / item[0].StdWgt;
                                            }
                                            else if (item[0].Catch == "E" && item[0].CaseCnt > 1)
                                            {
                                                invTrx.Cost = ftpFile.PRICE;
                                            }
                                            else if (item[0].Catch == "E" && item[0].CaseCnt == 1)
                                            {
                                                invTrx.Cost = ftpFile.PRICE * item[0].CaseCnt;
                                            }
                                            else
                                            {
                                                invTrx.Cost = ftpFile.PRICE;
                                            }
                                        }
                                    }

                                    // Rounds half away from zero, so 2.125 becomes 2.13 and not
                                    // the 2.12 that the default banker's rounding would give.
                                    invTrx.Cost = Math.Round(invTrx.Cost, 2, MidpointRounding.AwayFromZero);

                                    invTrx.Posted = 48;
                                    invTrx.CW = ftpFile.CW;
                                    invTrx.BW = bw;
                                    invTrx.Price = ftpFile.PRICE;
                                    invTrx.PUM = ftpFile.PUM;

                                    await App.ItemRepo.InsertInventoryTransactionAsync(invTrx);
                                    // Runs once per booked row, so when an item appears in several
                                    // rows, the last row's cost is the one left on the item.
                                    await App.ItemRepo.UpdateItemLastCost(invTrx.Cost, invTrx.ItemId);

                                    Log.Information("Item added to {@InvTrx}", invTrx);
                                    invTrx = null;

                                }

                                ftpFile = null;
                                item = null;
                            }
                        }

                        // Stops at the first file whose name matches; any other files in the
                        // listing are not examined.
                        break;
                    }
                }
            }
            }
            catch (Exception ex)
            {
                // Resets the parent view model as the success path does, then returns early, so no
                // RefreshInv message is sent after a failure.
                Log.Error("There was an {@Error} booking Delivery Number {DeliveryNum}", ex, DeliveryNum);
                viewModel.Process(false);
                viewModel.Status = "";
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", $"There was an error processing Delivery Number {DeliveryNum}.", ErrorOptions.TEXT);
                return;
            }

            // Sent whenever the try completes, even when no file matched and nothing was booked.
            MessagingCenter.Send(this, "RefreshInv");

            viewModel.Process(false);
            viewModel.Status = "";

            // Rows without a local item still count here, so a file with only unknown codes
            // navigates to InventoryPage instead of showing the alert.
            if (ftpFiles.Count > 0)
            {
                await Xamarin.Forms.Shell.Current.GoToAsync($"InventoryPage");
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", $"No transactions were found for Delivery Number {DeliveryNum}");
            }
        }
        #endregion

        #region Getters and Setters
        private string deliveryNum;
        /// <summary>
        /// The delivery number that is both concatenated into the file name and converted to the
        /// invoice reference. The setter raises a change so the popup's entry stays bound to it.
        /// </summary>
        public string DeliveryNum
        {
            get
            {
                return deliveryNum;
            }
            set
            {
                deliveryNum = value;
                OnPropertyChanged("DeliveryNum");
            }
        }
        #endregion
    }
}
