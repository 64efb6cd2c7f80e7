/*
 * Runs the two daily syncs between the device's local repository (App.ItemRepo) and a web API, and
 * handles end-of-day cash counting and emailing a settlement PDF. Start of Day gets a token
 * through the page and reloads the control row into Settings. It then calls a fixed chain of Load
 * methods; each one GETs one endpoint with the bearer token and the dbServer/dbName headers, turns
 * the JSON into model objects and inserts them, while moving Status, Progress and Processing for
 * the progress popup. End of Day first opens a counting popup (EndDay, EntryChanged), then
 * PaymentConfirmation backs up, sends settings, inventory transactions and sales transactions, and
 * locks the sent sales once the server answers OK. Token and Settings are shared state that every
 * request reads, so GetToken and LoadControl must run before any Load or Send method.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Text;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Serilog;
using Xamarin.Forms;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;

namespace MobileAppExercise.ViewModels
{ 
    public partial class SyncViewModel : BaseViewModel
    {
        /// <summary>
        /// The view this model drives. CheckConnection, GetToken, strToken and GoHome are all
        /// reached through it, so it must be assigned before InitializeAsync or any command runs,
        /// or those calls throw NullReferenceException.
        /// </summary>
        public Views.Sync page;

        /// <summary>
        /// Bound to the page's buttons. Each command wraps an async method in a Command, so Execute
        /// returns at the method's first await while the sync keeps running in the background.
        /// </summary>
        public ICommand StartDayCommand { get; }
        public ICommand EndDayCommand { get; }
        public ICommand UpdateCommand { get; }
        public ICommand RestoreDataCommand { get; }
        public ICommand CreateSettlementCommand { get; }
        public ICommand PaymentConfirmationCommand { get; }

        /// <summary>
        /// Starts every opacity at fully visible and leaves data entry enabled. StartDayOpacity and
        /// EndDayOpacity are set directly here, so they read 1 while StartDayEnabled and
        /// EndDayEnabled keep their default false until something assigns them through their
        /// setters.
        /// </summary>
        public SyncViewModel()
        {
            Opacity = 1;
            StartDayOpacity = 1;
            EndDayOpacity = 1;
            UpdateOpacity = 1;
            IsEntryEnabled = true;

            // These commands start the full multi-step operations. StartDay and
            // PaymentConfirmation catch their own exceptions, so a failing step shows an alert
            // instead of escaping the command.
            StartDayCommand = new Command(async () => await StartDay());
            EndDayCommand = new Command(async () => await EndDay());
            RestoreDataCommand = new Command(async () => await Restore());
            CreateSettlementCommand = new Command(async () => await CreateSettlementPdf());
            PaymentConfirmationCommand = new Command(async () => await PaymentConfirmation());

            // Each of these runs a single download step on its own, outside the Start of Day
            // chain. They read Token and Settings as they stand, so one of the full syncs or
            // LoadControl plus GetToken must already have filled them.
            LoadItemsCommand = new Command(async () => await LoadItems());
            LoadItemPricingCommand = new Command(async () => await LoadItemPricing());
            LoadItemCatCommand = new Command(async () => await LoadItemCat());
            LoadChainsCommand = new Command(async () => await LoadChains());
            LoadOrdersCommand = new Command(async () => await LoadOrders());
            LoadPromotionsCommand = new Command(async () => await LoadPromotions());
            LoadSettingsCommand = new Command(async () => await LoadSettings());
            LoadTruckItemsCommand = new Command(async () => await LoadTruckItems());
        }

        /// <summary>
        /// Fills Settings and LastSync from the stored control row first, then asks the page to
        /// check connectivity. The connection result is not used here; StartDay and EndDay ask
        /// again before they do anything.
        /// </summary>
        public async Task InitializeAsync()
        {
            await LoadControl();
            await page.CheckConnection();
        }

        /// <summary>
        /// Reads the control table; only the first row is used. An empty table leaves Settings and
        /// LastSync unchanged, so a device that has never synced keeps Settings null. StartDay
        /// calls this before and after LoadSettings to find out whether a new row arrived.
        /// </summary>
        async Task LoadControl()
        {
            List<Control> control = await App.ItemRepo.GetControlData();
            if (control.Count > 0)
            {
                Settings = control[0];
                // A null LastSyncTime means no sync has ever been recorded on this device;
                // otherwise the stored text is shown after the prefix, e.g. "Last sync: " plus the
                // stored time string.
                if (control[0].LastSyncTime == null)
                {
                    LastSync = "No initial sync";
                }
                else
                {
                    LastSync = "Last sync: " + control[0].LastSyncTime;
                }
            }
        }

        /// <summary>
        /// Processing is also the busy guard checked by StartDay, EndDay and Restore. Setting it
        /// dims the whole page to 0.3 opacity. Each Load method sets it true at its start and false
        /// at its end, so during a chain it flips once per step. A Load that throws skips its
        /// reset, and the catch blocks in StartDay and PaymentConfirmation clear it instead.
        /// </summary>
        public void IsProcessing(bool processing)
        {
            Processing = processing;
            if (processing)
            {
                Opacity = 0.3;
            }
            else
            {
                Opacity = 1;
            }
        }

        /// <summary>
        /// Clears every checkpoint flag, progress icon and the bar itself, so a new Start of Day or
        /// End of Day popup starts empty and shows nothing left over from the previous run.
        /// </summary>
        void ResetProgress()
        {
            Progress = 0;
            SettingsFinishedLoading = false;
            CustomersFinishedLoading = false;
            ItemsFinishedLoading = false;
            TransactionsFinishedLoading = false;
            InventoryFinishedLoading = false;
            BackupFinishedLoading = false;
            SettingsFinishedSending = false;
            InventoryFinishedSending = false;
            TransactionsFinishedSending = false;
            BackupProgressIcon = null;
            SettingsProgressIcon = null;
            InvTransactionsProgressIcon = null;
            TransactionsProgressIcon = null;
        }

        /// <summary>
        /// Delegates the token request to the page, then copies page.strToken into Token, which
        /// every request sends as the bearer value. A null or empty token throws, which sends
        /// StartDay or PaymentConfirmation straight to its catch block with the message "Couldn't
        /// get a token."
        /// </summary>
        async Task GetToken()
        {
            TokenStatus = "Getting token...";
            await page.GetToken();
            Token = page.strToken;
            if (string.IsNullOrEmpty(Token))
            {
                throw new InvalidOperationException("Couldn't get a token.");
            }
            TokenStatus = "";
        }

        /// <summary>
        /// Refuses to start when the button is disabled, when another step is running, or when the
        /// page reports no connection. CheckConnection comes last in the condition, so it is only
        /// awaited when the first two checks pass.
        /// </summary>
        async Task StartDay()
        {
            if (!StartDayEnabled || Processing || !await page.CheckConnection())
            {
                return;
            }

            // Resets the checkpoints and switches the popup to its download view before it opens.
            // The popup receives this view model, so everything below shows up live through the
            // bound properties.
            ResetProgress();
            PopupHeaderText = "Start of Day";
            ShowProgressBar = true;
            Uploading = false;
            Downloading = true;
            await PopupNavigation.Instance.PushAsync(new SyncProgressPopup(this));
            try
            {
                // The token and a fresh Settings row must come first; every Load call below builds
                // its headers from Token and Settings.
                await GetToken();
                await LoadControl();
                // Captures the sync time before settings are downloaded. After LoadSettings the
                // row is reloaded, and the comparison below tells whether a new row was stored.
                // For example, "X" before and "X" after means no new row, so the chain stops. A
                // control row that is still missing also stops it. The finally block still runs on
                // this early return.
                string lastSyncTime = Settings?.LastSyncTime;
                await LoadSettings();
                await LoadControl();
                if (Settings == null || Settings.LastSyncTime == lastSyncTime)
                {
                    // Settings were refused; LoadSettings has told the user.
                    return;
                }
                // The customer-side tables load first. LoadItemCat moves Progress to 20 and
                // LoadCustomers to 40, and the line after LoadInvoiceStyles marks 50. LoadChains,
                // LoadChainItems, LoadDepts and LoadOpenAR do not move the bar, so it stays at 40
                // while they run.
                await LoadItemCat();
                await LoadReasons();
                await LoadCustomers();
                await LoadChains();
                await LoadChainItems();
                await LoadDepts();
                await LoadOpenAR();
                await LoadSurcharges();
                await LoadInvoiceStyles();
                Progress = 50;
                CustomersFinishedLoading = true;
                // The item-side tables: LoadItems sets 60, LoadItemPricing sets 70 and
                // LoadPromotions sets 90. LoadOrders runs after LoadItems because it looks up each
                // unpriced line's item in the repository.
                await LoadItems();
                await LoadItemPricing();
                await LoadOrders();
                await LoadTransactions();
                await LoadPromotions();
                await LoadTruckItems();
                // Recorded only after every step above has finished without throwing. Any
                // exception skips it and jumps to the catch block.
                await App.ItemRepo.SetLastSyncOperation("Start of Day");
                Log.Information("Start of day finished");

                // Closes every open popup, including the progress popup, before the success alert,
                // then returns the page to its home view.
                await ClosePopups();
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Start of Day complete.", ErrorOptions.TEXT);
                page.GoHome();
            }
            catch (Exception ex)
            {
                // Any step's exception lands here, including the token failure. Tables that loaded
                // before the failure have already been written to the repository, and nothing here
                // undoes them. The message shown to the user carries ex.Message.
                Log.Error("{@Error} during start of day", ex);
                IsProcessing(false);
                await ClosePopups();
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error during Start of Day.\n\n" + ex.Message, ErrorOptions.TEXT);
            }
            finally
            {
                // Runs on success, on failure and on the early return after refused settings.
                // LoadControl here refreshes the LastSync text from whatever the chain managed to
                // store.
                Downloading = false;
                TokenStatus = "";
                await LoadControl();
            }
        }

        /// <summary>
        /// Pops until the stack is empty, so nested popups close as well, such as the counting
        /// popup under the progress popup. Each pop is awaited with animation before the next, so
        /// they close one after another.
        /// </summary>
        async Task ClosePopups()
        {
            while (PopupNavigation.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
        }

        /// <summary>
        /// Five endpoints, each loaded in turn through LoadList with its own status text and
        /// repository insert. An exception in one stops the rest, and the Task&lt;int&gt; each
        /// insert returns is discarded.
        /// </summary>
        async Task LoadCustomers()
        {
            await LoadList<Customers>("customers", "Loading customers...", App.ItemRepo.InsertCustomersAsync);
            await LoadList<Terms>("terms", "Loading terms...", App.ItemRepo.InsertTermsAsync);
            await LoadList<Salesmen>("salesmen", "Loading salesmen...", App.ItemRepo.InsertSalesmenAsync);
            await LoadList<CustPar>("custPars", "Loading customer pars...", App.ItemRepo.InsertCustPars);
            await LoadList<CustRoutes>("custRoutes", "Loading customer routes...", App.ItemRepo.InsertCustRoutes);
            Progress = 40;
        }

        /// <summary>
        /// Downloads path (appended to the "baseUrl" application property) and stores the result
        /// through insert. A missing "baseUrl" key throws from the Properties lookup. Any status
        /// code is parsed the same way, so the body alone decides the result. Processing is cleared
        /// at the end only when nothing threw.
        /// </summary>
        async Task LoadList<T>(string path, string status, Func<List<T>, Task<int>> insert)
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                // The same headers are built on a new HttpClient for every call: JSON accept,
                // bearer token, and the server and database names from Settings. A null Settings
                // throws here.
                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + path))
                {
                    using (var content = response.Content)
                    {
                        Status = status;
                        string strContent = await content.ReadAsStringAsync();

                        // The API may return one bare object instead of an array. JArray.Parse
                        // fails on {"id":1}, so the text is wrapped into [{"id":1}], which parses
                        // as a one-element array. An empty body becomes "[]" and yields an empty
                        // list. A body that is neither JSON form makes the second parse throw,
                        // which ends the calling sync.
                        JArray json;
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception)
                        {
                            json = JArray.Parse("[" + strContent + "]");
                        }

                        List<T> result = new List<T>();
                        // Only object elements are visited, so scalars or nested arrays in the
                        // top-level array are skipped. An object that fails ToObject<T> is left
                        // out without any log or status change, so the inserted list can be
                        // shorter than the response.
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            try
                            {
                                result.Add(obj.ToObject<T>());
                            }
                            catch (Exception)
                            {

                            }
                        }

                        await insert(result);
                    }
                }
            }
            IsProcessing(false);
        }

        /// <summary>
        /// Opens the counting popup for End of Day; the actual upload waits for
        /// PaymentConfirmation. Like StartDay, it does nothing when disabled, busy or offline.
        /// </summary>
        async Task EndDay()
        {
            if (!EndDayEnabled || Processing || !await page.CheckConnection())
            {
                return;
            }

            // Every count and the expense start from zero on each opening, so the popup never
            // carries over numbers from a previous attempt.
            Hundreds = 0;
            Fifties = 0;
            Twenties = 0;
            Tens = 0;
            Fives = 0;
            Ones = 0;
            Coins = 0;
            ExpenseAmount = 0;
            Expense = null;

            double checks = 0;
            foreach (Check payment in await App.ItemRepo.GetCheckPaymentsByShipDate(FirstShipDate, LastShipDate))
            {
                checks += Convert.ToDouble(payment.PayAmt.Replace("$", string.Empty));
            }
            // Cash payments are summed the same way. They feed only Expected, because the counted
            // bills and coins stand in for cash on the popup.
            double cash = 0;
            foreach (Check payment in await App.ItemRepo.GetCashPaymentsByShipDate(FirstShipDate, LastShipDate))
            {
                cash += Convert.ToDouble(payment.PayAmt.Replace("$", string.Empty));
            }
            // Both figures are rounded half away from zero to cents. With checks 120.5 and cash
            // 80.25, Checks is 120.5 and Expected is 200.75.
            Checks = Math.Round(checks, 2, MidpointRounding.AwayFromZero);
            Expected = Math.Round(checks + cash, 2, MidpointRounding.AwayFromZero);
            // With every count and the expense at zero, this starts Total equal to Checks, e.g.
            // 120.5, before the popup opens.
            EntryChanged();

            await PopupNavigation.Instance.PushAsync(new EndOfDayPopup(this));
        }

        /// <summary>
        /// Public so the counting popup can run it. The denomination setters only raise change
        /// notification, so Total changes only when this method runs.
        /// </summary>
        public void EntryChanged()
        {
            // Expense receipts stand for cash spent on the road.
            var total = Hundreds * 100 + Fifties * 50 + Twenties * 20 + Tens * 10 + Fives * 5 + Ones + Coins + Checks + ExpenseAmount;
            // Bill counts are ints multiplied by face value, while Coins, Checks and ExpenseAmount
            // are already dollar amounts. For example 2 hundreds, 1 twenty, 3 ones, 0.45 coins,
            // 120.5 checks and 15 expense add to 358.95.
            Total = Math.Round(total, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Performs the End of Day upload after the count is confirmed. It first closes the
        /// counting popup, then opens the progress popup in upload mode. Steps run in this order:
        /// token, control row, backup, settings, inventory transactions, sales transactions. Only
        /// an exception stops the chain, so a step that returns false still lets the later steps
        /// and the "End of Day" record run.
        /// </summary>
        async Task PaymentConfirmation()
        {
            await ClosePopups();

            ResetProgress();
            PopupHeaderText = "End of Day";
            ShowProgressBar = true;
            Downloading = false;
            Uploading = true;
            IsProcessing(true);
            await PopupNavigation.Instance.PushAsync(new SyncProgressPopup(this));
            try
            {
                await GetToken();
                await LoadControl();

                // The local database is backed up before anything is sent. Its checkpoint turns
                // green as soon as DoBackup returns; an exception skips every send below.
                Status = "Backing up database...";
                await Backup.DoBackup();
                BackupProgressIcon = "green_check_icon.png";
                BackupFinishedLoading = true;

                // The settings checkpoint turns green only when SendSettings reports success. A
                // false result leaves the icon empty and moves on.
                if (await SendSettings())
                {
                    SettingsProgressIcon = "green_check_icon.png";
                }
                // The inventory checkpoint uses a separate test: it turns green only when the
                // repository has no inventory rows left after SendInvTransactions, whatever that
                // call did.
                await SendInvTransactions();
                if ((await App.ItemRepo.GetAllInventory()).Count == 0)
                {
                    InvTransactionsProgressIcon = "green_check_icon.png";
                }
                // SendTransactions reports a non-OK reply with its own alert and returns false.
                // The chain still continues to record the operation.
                if (await SendTransactions())
                {
                    TransactionsProgressIcon = "green_check_icon.png";
                }
                await App.ItemRepo.SetLastSyncOperation("End of Day");
                Log.Information("End of day finished");

                IsProcessing(false);
                await ClosePopups();
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "End of Day complete.", ErrorOptions.TEXT);
                page.GoHome();
            }
            catch (Exception ex)
            {
                // Any exception from the backup, the sends or the token request ends here. Steps
                // that finished before it, including a transaction lock, stay in effect.
                Log.Error("{@Error} during end of day", ex);
                IsProcessing(false);
                await ClosePopups();
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error during End of Day.\n\n" + ex.Message, ErrorOptions.TEXT);
            }
            finally
            {
                // Only the upload mode and token text are reset. Unlike StartDay, LastSync is not
                // reloaded here.
                Uploading = false;
                TokenStatus = "";
            }
        }

        // End of Day takes every transaction not yet locked by an earlier end of day.
        static readonly string FirstShipDate = DateTime.MinValue.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        /// <summary>
        /// With the invariant culture the two bounds are always "0001-01-01" and "9999-12-31",
        /// whatever the device's calendar or language, so every ship date falls between them.
        /// </summary>
        static readonly string LastShipDate = DateTime.MaxValue.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// Uploads every transaction in the full date range as one JSON array. Each header gets its
        /// invoice lines and payments with two repository queries per header before serialization,
        /// so the body nests lines and payments under each header. Returns false only for a non-OK
        /// reply; network or repository failures throw to the caller.
        /// </summary>
        public async Task<bool> SendTransactions()
        {
            Status = "Sending transactions...";
            var sent = true;
            List<SlsHdrDisplay> transactions = await App.ItemRepo.GetTransactionsByShipDate(FirstShipDate, LastShipDate);
            foreach (var transaction in transactions)
            {
                transaction.Lines = await App.ItemRepo.GetSlsLinAsyncInvoices(transaction.SlsHdrId);
                transaction.Pmts = await App.ItemRepo.GetSlsPayBySlshdrId(transaction.SlsHdrId);
            }
            var body = JsonConvert.SerializeObject(transactions);

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);
                // The truck code goes in a route header next to the database headers used by the
                // downloads; Settings must already be loaded or this throws.
                client.DefaultRequestHeaders.Add("route", Settings.TruckCode);
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(Application.Current.Properties["baseUrl"].ToString() + "Transactions"),
                };

                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                // ResponseContentRead makes SendAsync wait for the whole body before returning.
                // The body is read but not used for the result.
                using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead))
                using (HttpContent content = response.Content)
                {
                    var statusCode = response.StatusCode.ToString();
                    var result = await content.ReadAsStringAsync();
                    // The status name is compared with "OK", so only HTTP 200 counts as success. A
                    // 201 gives "Created" and is reported as a failure, like any error status.
                    if (statusCode != "OK")
                    {
                        // The whole JSON payload goes into the warning log, so a failed batch can
                        // be found in the logs.
                        Log.Warning("Failed to send {Transactions} to PC", body);
                        sent = false;
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error trying to send transactions.", ErrorOptions.TEXT);
                    }
                    else
                    {
                        // Locks the same range only after an OK reply, so the next End of Day
                        // sends only transactions added afterwards. After a failure nothing is
                        // locked, and the same transactions go out again on the next attempt.
                        await App.ItemRepo.LockTransactions(FirstShipDate, LastShipDate);
                        Log.Information("Sent {Transactions} to PC", body);
                    }
                }
            }

            // Progress reaches 100 and the checkpoint is marked on success and on failure alike;
            // only the returned flag tells them apart.
            Progress = 100;
            TransactionsFinishedSending = true;
            return sent;
        }

        /// <summary>
        /// Opens the backup selection popup. It uses the same enabled and busy guard as StartDay
        /// but does not check the connection.
        /// </summary>
        async Task Restore()
        {
            if (!StartDayEnabled || Processing)
            {
                return;
            }

            await PopupNavigation.Instance.PushAsync(new BackupSelectionPopup());
        }

        /// <summary>
        /// Mails the settlement PDF that CreateSettlementPdf saved under this name to the company.
        /// </summary>
        public async Task<bool> EmailSettlementReport(string filename)
        {
            // SendingEmail stays true for the whole attempt and is cleared in finally, on every
            // exit path.
            SendingEmail = true;
            try
            {
                // Only the first control row is used. An empty table makes control[0] throw
                // ArgumentOutOfRangeException, which the catch turns into the error alert and a
                // false result.
                var control = await App.ItemRepo.GetControlData();
                var supportEmail = "support@vendor.example";

                // A company email stored in the control row replaces the built-in recipient; null
                // or empty keeps the built-in one.
                if (control[0].companyEmail != null && control[0].companyEmail != "")
                {
                    supportEmail = control[0].companyEmail;
                }

                var message = new MimeMessage();
                // The sender is the report mailbox from the control row, and the display name is
                // the control row's Name for both sender and recipient.
                message.From.Add(new MailboxAddress(control[0].Name, control[0].RptMailEmail));
                message.To.Add(new MailboxAddress(control[0].Name, supportEmail));
                message.Subject = $"Settlement Report {control[0].TruckCode} {DateTime.Now:MM/dd/yyyy}";

                // Looks for the PDF in DownloadsFolder by substring, and the last match found
                // wins. A filename of "Settle_12" matches both "Settle_12.pdf" and
                // "Settle_123.pdf". With no match fullPath stays empty, and File.ReadAllBytes
                // throws, which the catch reports as an email error.
                var fullPath = "";
                DirectoryInfo downloads = new DirectoryInfo(DownloadsFolder);
                if (downloads.Exists)
                {
                    foreach (var file in downloads.GetFiles())
                    {
                        if (file.FullName.Contains(filename))
                        {
                            fullPath = file.FullName;
                        }
                    }
                }

                BodyBuilder bodyBuilder = new BodyBuilder();
                bodyBuilder.TextBody = "Please see attached settlement report from " + control[0].Name + ".";
                // The attachment is always named filename plus ".pdf", whatever the matched file
                // on disk is called.
                bodyBuilder.Attachments.Add(filename + ".pdf", File.ReadAllBytes(fullPath));
                message.Body = bodyBuilder.ToMessageBody();

                string response;
                using (SmtpClient client = new SmtpClient())
                {
                    // The port is stored as text and converted with Convert.ToInt32, so a
                    // non-numeric value throws FormatException. SecureSocketOptions.Auto lets
                    // MailKit pick SSL or STARTTLS from the port and the server's capabilities.
                    // Connect, Authenticate and Send are the synchronous MailKit calls and block
                    // the caller until each finishes.
                    client.Connect(control[0].RptMailServer, Convert.ToInt32(control[0].RptMailPort), SecureSocketOptions.Auto);
                    client.Authenticate(control[0].RptMailEmail, control[0].RptMailPwd);
                    response = client.Send(message);

                    client.Disconnect(true);
                }

                // Send throws when the server refuses the message, so any reply it returns, in
                // whatever wording, is the server's acceptance.
                if (response != null)
                {
                    // The PDF is deleted after a successful send, so a later search for the same
                    // name cannot attach it again.
                    if (File.Exists(fullPath)) { File.Delete(fullPath); }

                    Log.Information("Settlement report emailed to {EmailAddress}", supportEmail);
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Settlement report sent.", ErrorOptions.TEXT);
                    return true;
                }

                // Reached only when Send returned null. The warning logs that null value as the
                // status code.
                Log.Warning("{StatusCode} Failed to email settlement report", response);
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error sending email.", ErrorOptions.TEXT);
                return false;
            }
            catch (Exception ex)
            {
                // Connection, login, file and conversion failures all end here with the same user
                // message, and the method returns false.
                Log.Error("{@Error} trying to email settlement report", ex);
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error sending email.", ErrorOptions.TEXT);
                return false;
            }
            finally
            {
                SendingEmail = false;
            }
        }

        /// <summary>
        /// Where ISave.SaveAndView writes the PDFs (the device's Download folder).
        /// </summary>
        public static string DownloadsFolder
        {
            get
            {
                // The path is the app's private data directory plus "Download".
                // EmailSettlementReport checks the folder exists before listing it, so a missing
                // folder just means no file is found.
                return Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Download");
            }
        }

        private bool startDayEnabled;
        /// <summary>
        /// Assigning this also dims the Start of Day button to 0.3 or restores it to 1. StartDay
        /// and Restore refuse to run while it is false.
        /// </summary>
        public bool StartDayEnabled
        {
            get
            {
                return startDayEnabled;
            }
            set
            {
                startDayEnabled = value;
                StartDayOpacity = value ? 1 : 0.3;
                OnPropertyChanged("StartDayEnabled");
            }
        }
        private bool endDayEnabled;
        /// <summary>
        /// Same pairing as StartDayEnabled: the setter keeps EndDayOpacity in step, and EndDay
        /// returns at once while this is false.
        /// </summary>
        public bool EndDayEnabled
        {
            get
            {
                return endDayEnabled;
            }
            set
            {
                endDayEnabled = value;
                EndDayOpacity = value ? 1 : 0.3;
                OnPropertyChanged("EndDayEnabled");
            }
        }
        private string token;
        /// <summary>
        /// Sent as the bearer value by every download and upload. GetToken is the only method here
        /// that assigns it.
        /// </summary>
        public string Token
        {
            get
            {
                return token;
            }
            set
            {
                token = value;
                OnPropertyChanged("Token");
            }
        }
        private Control settings;
        /// <summary>
        /// The first stored control row. It provides the server name, database name and truck code
        /// headers, and the report mail settings are read from a fresh copy. Each request
        /// dereferences it without a null check.
        /// </summary>
        public Control Settings
        {
            get
            {
                return settings;
            }
            set
            {
                settings = value;
                OnPropertyChanged("Settings");
            }
        }
        private string tokenStatus;
        /// <summary>
        /// Shows "Getting token..." while the page fetches a token. StartDay's and
        /// PaymentConfirmation's finally blocks clear it on every exit.
        /// </summary>
        public string TokenStatus
        {
            get
            {
                return tokenStatus;
            }
            set
            {
                tokenStatus = value;
                OnPropertyChanged("TokenStatus");
            }
        }
        private string status;
        /// <summary>
        /// Text for the progress popup. Each download sets a connecting message before its request
        /// and a step-specific message once the response arrives.
        /// </summary>
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }
        private string lastSync;
        /// <summary>
        /// Set only by LoadControl, from the stored control row's LastSyncTime.
        /// </summary>
        public string LastSync
        {
            get
            {
                return lastSync;
            }
            set
            {
                lastSync = value;
                OnPropertyChanged("LastSync");
            }
        }
        private bool processing;
        public bool Processing
        {
            get
            {
                return processing;
            }
            set
            {
                processing = value;
                OnPropertyChanged("Processing");
            }
        }
        private double opacity;
        /// <summary>
        /// Whole-page opacity, switched between 1 and 0.3 by IsProcessing to show that a step is
        /// running.
        /// </summary>
        public double Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                opacity = value;
                OnPropertyChanged("Opacity");
            }
        }
        private double startDayOpacity;
        public double StartDayOpacity
        {
            get
            {
                return startDayOpacity;
            }
            set
            {
                startDayOpacity = value;
                OnPropertyChanged("StartDayOpacity");
            }
        }
        private double endDayOpacity;
        public double EndDayOpacity
        {
            get
            {
                return endDayOpacity;
            }
            set
            {
                endDayOpacity = value;
                OnPropertyChanged("EndDayOpacity");
            }
        }
        private double updateOpacity;
        public double UpdateOpacity
        {
            get
            {
                return updateOpacity;
            }
            set
            {
                updateOpacity = value;
                OnPropertyChanged("UpdateOpacity");
            }
        }
        private string popupHeaderText;
        public string PopupHeaderText
        {
            get
            {
                return popupHeaderText;
            }
            set
            {
                popupHeaderText = value;
                OnPropertyChanged("PopupHeaderText");
            }
        }
        private double progress;
        /// <summary>
        /// Percent for the progress bar, set only at fixed checkpoints: 20 after categories, 40
        /// after customers, 50 after invoice styles, 60 after items, 70 after pricing, 90 after
        /// promotions and 100 after transactions are sent.
        /// </summary>
        public double Progress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }
        private bool showProgressBar;
        public bool ShowProgressBar
        {
            get
            {
                return showProgressBar;
            }
            set
            {
                showProgressBar = value;
                OnPropertyChanged("ShowProgressBar");
            }
        }
        private bool downloading;
        /// <summary>
        /// StartDay sets this true for the download view, and its finally block clears it.
        /// </summary>
        public bool Downloading
        {
            get
            {
                return downloading;
            }
            set
            {
                downloading = value;
                OnPropertyChanged("Downloading");
            }
        }
        private bool uploading;
        /// <summary>
        /// PaymentConfirmation sets this true for the upload view, and its finally block clears it.
        /// </summary>
        public bool Uploading
        {
            get
            {
                return uploading;
            }
            set
            {
                uploading = value;
                OnPropertyChanged("Uploading");
            }
        }
        private bool printing;
        public bool Printing
        {
            get
            {
                return printing;
            }
            set
            {
                printing = value;
                OnPropertyChanged("Printing");
            }
        }
        private bool sendingEmail;
        /// <summary>
        /// True only while EmailSettlementReport is working.
        /// </summary>
        public bool SendingEmail
        {
            get
            {
                return sendingEmail;
            }
            set
            {
                sendingEmail = value;
                OnPropertyChanged("SendingEmail");
            }
        }
        private bool settingsFinishedLoading;
        /// <summary>
        /// The checkpoint flags are all cleared by ResetProgress. In this class StartDay sets
        /// CustomersFinishedLoading, LoadItems sets ItemsFinishedLoading, PaymentConfirmation sets
        /// BackupFinishedLoading, and SendTransactions sets TransactionsFinishedSending.
        /// </summary>
        public bool SettingsFinishedLoading
        {
            get
            {
                return settingsFinishedLoading;
            }
            set
            {
                settingsFinishedLoading = value;
                OnPropertyChanged("SettingsFinishedLoading");
            }
        }
        private bool customersFinishedLoading;
        public bool CustomersFinishedLoading
        {
            get
            {
                return customersFinishedLoading;
            }
            set
            {
                customersFinishedLoading = value;
                OnPropertyChanged("CustomersFinishedLoading");
            }
        }
        private bool itemsFinishedLoading;
        public bool ItemsFinishedLoading
        {
            get
            {
                return itemsFinishedLoading;
            }
            set
            {
                itemsFinishedLoading = value;
                OnPropertyChanged("ItemsFinishedLoading");
            }
        }
        private bool transactionsFinishedLoading;
        public bool TransactionsFinishedLoading
        {
            get
            {
                return transactionsFinishedLoading;
            }
            set
            {
                transactionsFinishedLoading = value;
                OnPropertyChanged("TransactionsFinishedLoading");
            }
        }
        private bool inventoryFinishedLoading;
        public bool InventoryFinishedLoading
        {
            get
            {
                return inventoryFinishedLoading;
            }
            set
            {
                inventoryFinishedLoading = value;
                OnPropertyChanged("InventoryFinishedLoading");
            }
        }
        private bool backupFinishedLoading;
        public bool BackupFinishedLoading
        {
            get
            {
                return backupFinishedLoading;
            }
            set
            {
                backupFinishedLoading = value;
                OnPropertyChanged("BackupFinishedLoading");
            }
        }
        private bool settingsFinishedSending;
        public bool SettingsFinishedSending
        {
            get
            {
                return settingsFinishedSending;
            }
            set
            {
                settingsFinishedSending = value;
                OnPropertyChanged("SettingsFinishedSending");
            }
        }
        private bool inventoryFinishedSending;
        public bool InventoryFinishedSending
        {
            get
            {
                return inventoryFinishedSending;
            }
            set
            {
                inventoryFinishedSending = value;
                OnPropertyChanged("InventoryFinishedSending");
            }
        }
        private bool transactionsFinishedSending;
        public bool TransactionsFinishedSending
        {
            get
            {
                return transactionsFinishedSending;
            }
            set
            {
                transactionsFinishedSending = value;
                OnPropertyChanged("TransactionsFinishedSending");
            }
        }
        private string backupProgressIcon;
        /// <summary>
        /// Image file names for the upload checkpoints. PaymentConfirmation sets them to the green
        /// check file and ResetProgress clears them back to null, which leaves no image.
        /// </summary>
        public string BackupProgressIcon
        {
            get
            {
                return backupProgressIcon;
            }
            set
            {
                backupProgressIcon = value;
                OnPropertyChanged("BackupProgressIcon");
            }
        }
        private string settingsProgressIcon;
        public string SettingsProgressIcon
        {
            get
            {
                return settingsProgressIcon;
            }
            set
            {
                settingsProgressIcon = value;
                OnPropertyChanged("SettingsProgressIcon");
            }
        }
        private string invTransactionsProgressIcon;
        public string InvTransactionsProgressIcon
        {
            get
            {
                return invTransactionsProgressIcon;
            }
            set
            {
                invTransactionsProgressIcon = value;
                OnPropertyChanged("InvTransactionsProgressIcon");
            }
        }
        private int hundreds;
        /// <summary>
        /// Bill counts from the counting popup; EndDay resets them to zero. EntryChanged multiplies
        /// each count by its face value.
        /// </summary>
        public int Hundreds
        {
            get
            {
                return hundreds;
            }
            set
            {
                hundreds = value;
                OnPropertyChanged("Hundreds");
            }
        }
        private int fifties;
        public int Fifties
        {
            get
            {
                return fifties;
            }
            set
            {
                fifties = value;
                OnPropertyChanged("Fifties");
            }
        }
        private int twenties;
        public int Twenties
        {
            get
            {
                return twenties;
            }
            set
            {
                twenties = value;
                OnPropertyChanged("Twenties");
            }
        }
        private int tens;
        public int Tens
        {
            get
            {
                return tens;
            }
            set
            {
                tens = value;
                OnPropertyChanged("Tens");
            }
        }
        private int fives;
        public int Fives
        {
            get
            {
                return fives;
            }
            set
            {
                fives = value;
                OnPropertyChanged("Fives");
            }
        }
        private int ones;
        public int Ones
        {
            get
            {
                return ones;
            }
            set
            {
                ones = value;
                OnPropertyChanged("Ones");
            }
        }
        private double coins;
        /// <summary>
        /// A dollar amount rather than a count: EntryChanged adds it unchanged, so 0.45 means 45
        /// cents.
        /// </summary>
        public double Coins
        {
            get
            {
                return coins;
            }
            set
            {
                coins = value;
                OnPropertyChanged("Coins");
            }
        }
        private double checks;
        /// <summary>
        /// The rounded total of check payments set by EndDay. It is part of both Total and
        /// Expected, so checks need no separate counting.
        /// </summary>
        public double Checks
        {
            get
            {
                return checks;
            }
            set
            {
                checks = value;
                OnPropertyChanged("Checks");
            }
        }
        private double expenseAmount;
        /// <summary>
        /// Added to Total unchanged by EntryChanged; EndDay resets it to zero.
        /// </summary>
        public double ExpenseAmount
        {
            get
            {
                return expenseAmount;
            }
            set
            {
                expenseAmount = value;
                OnPropertyChanged("ExpenseAmount");
            }
        }
        private double total;
        /// <summary>
        /// Computed only by EntryChanged, rounded to cents.
        /// </summary>
        public double Total
        {
            get
            {
                return total;
            }
            set
            {
                total = value;
                OnPropertyChanged("Total");
            }
        }
        private double expected;
        /// <summary>
        /// Check payments plus cash payments as recorded, rounded to cents by EndDay, for
        /// comparison with the counted Total.
        /// </summary>
        public double Expected
        {
            get
            {
                return expected;
            }
            set
            {
                expected = value;
                OnPropertyChanged("Expected");
            }
        }
        private string expense;
        /// <summary>
        /// Free-text expense field, cleared to null each time EndDay opens the popup.
        /// </summary>
        public string Expense
        {
            get
            {
                return expense;
            }
            set
            {
                expense = value;
                OnPropertyChanged("Expense");
            }
        }
        private bool isEntryEnabled;
        /// <summary>
        /// Set true by the constructor; nothing else in this class changes it.
        /// </summary>
        public bool IsEntryEnabled
        {
            get
            {
                return isEntryEnabled;
            }
            set
            {
                isEntryEnabled = value;
                OnPropertyChanged("IsEntryEnabled");
            }
        }

        private string transactionsProgressIcon;
        public string TransactionsProgressIcon
        {
            get
            {
                return transactionsProgressIcon;
            }
            set
            {
                transactionsProgressIcon = value;
                OnPropertyChanged("TransactionsProgressIcon");
            }
        }

        /// <summary>
        /// Downloads invoice styles with the same request, wrap-on-failure parse and
        /// skip-on-failure conversion as the other loads. Each style object holds a nested Columns
        /// list, which is flattened into two tables. For example, two styles with 3 and 4 columns
        /// produce 2 style rows and 7 column rows. Styles are inserted before columns.
        /// </summary>
        async Task LoadInvoiceStyles()
        {
            //Get all invoice styles info
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            string strContent;
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "invoiceStyles"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading invoice styles...";

                        JArray json;
                        List<Models.InvoiceStylesJSON.Root> jsonList = new List<Models.InvoiceStylesJSON.Root>();

                        strContent = await content.ReadAsStringAsync();
                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }


                        foreach (JObject obj in json.Children<JObject>())
                        {
                            Models.InvoiceStylesJSON.Root invoiceStyle = new Models.InvoiceStylesJSON.Root();
                            try
                            {
                                invoiceStyle = obj.ToObject<Models.InvoiceStylesJSON.Root>();
                                jsonList.Add(invoiceStyle);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        // Copies the style fields one by one into the stored InvoiceStyles model,
                        // leaving the nested columns behind.
                        List<Models.InvoiceStyles> invoiceStylesList = new List<Models.InvoiceStyles>();
                        foreach (Models.InvoiceStylesJSON.Root i in jsonList)
                        {
                            Models.InvoiceStyles invoiceStyles = new Models.InvoiceStyles();
                            invoiceStyles.invoiceStyleId = i.invoiceStyleId;
                            invoiceStyles.invoiceStyleName = i.invoiceStyleName;
                            invoiceStyles.showBarcodes = i.showBarcodes;
                            invoiceStyles.showChainComments = i.showChainComments;
                            invoiceStyles.showComments = i.showComments;
                            invoiceStyles.showCustComments = i.showCustComments;
                            invoiceStyles.showDisclaimer = i.showDisclaimer;
                            invoiceStyles.casePricing = i.casePricing;

                            invoiceStylesList.Add(invoiceStyles);

                        }

                        // Each column keeps the invoiceStyleId it carried in the JSON; the parent
                        // style's id is not copied onto it. A style whose Columns is null throws
                        // here before anything is inserted.
                        List<Models.Columns> columns = new List<Models.Columns>();
                        foreach (Models.InvoiceStylesJSON.Root obj in jsonList)
                        {
                            for (int i = 0; i < obj.Columns.Count; i++)
                            {
                                Models.Columns column = new Models.Columns();
                                column.invoiceStyleId = obj.Columns[i].invoiceStyleId;
                                column.fieldName = obj.Columns[i].fieldName;
                                column.uniqueFieldName = obj.Columns[i].uniqueFieldName;
                                column.fieldSequence = obj.Columns[i].fieldSequence;
                                column.fieldLabel = obj.Columns[i].fieldLabel;
                                column.fieldAlignment = obj.Columns[i].fieldAlignment;

                                columns.Add(column);
                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertInvoiceStyles(invoiceStylesList);
                        await App.ItemRepo.InsertColumns(columns);

                        // This runs after both inserts, so it never stops rows from being written.
                        // The alert appears only when removing every "$" and the final character
                        // leaves an empty string.
                        strContent = strContent.Replace("$", string.Empty);
                        strContent = strContent.Remove(strContent.Length - 1, 1);
                        if (!(strContent != ""))
                        {
                            await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile(@"GaltaroError.wav", "Error", "Couldn't load Invoice Design.", ErrorOptions.TEXT);
                        }
                    }
                }
            }
            IsProcessing(false);
        }

        public ICommand LoadItemsCommand { get; }
        /// <summary>
        /// Parses the items response once and converts each object twice, into Items and into
        /// ItemsDisplay, which are inserted separately. Conversion failures are dropped separately
        /// in each pass, so the two tables can end up with different counts. Progress 60 and the
        /// items checkpoint are set only when nothing threw.
        /// </summary>
        async Task LoadItems()
        {
            //Get all items info
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "Items"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading items...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;
                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<Items> result = new List<Items>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            Items item = new Items();
                            try
                            {
                                item = obj.ToObject<Items>();
                                result.Add(item);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertItemsAsync(result);

                        List<Models.ItemsDisplay> itemsDisplayResult = new List<Models.ItemsDisplay>();

                        foreach (JObject obj in json.Children<JObject>())
                        {
                            Models.ItemsDisplay itemDisplay = new Models.ItemsDisplay();
                            try
                            {
                                itemDisplay = obj.ToObject<Models.ItemsDisplay>();
                                itemsDisplayResult.Add(itemDisplay);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        await App.ItemRepo.InsertItemsDisplayAsync(itemsDisplayResult);
                    }
                }
            }
            Progress = 60;
            ItemsFinishedLoading = true;
            IsProcessing(false);
        }

        public ICommand LoadItemPricingCommand { get; }
        /// <summary>
        /// The same pattern as the other loads, for item prices, plus a Keep-Alive connection
        /// header; Progress reaches 70 only on success.
        /// </summary>
        async Task LoadItemPricing()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);
                client.DefaultRequestHeaders.Add("Connection", "Keep-Alive");

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "ItemPricing"))
                {
                    using (var content = response.Content)
                    {

                        Status = "Loading item pricing...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;
                        List<ItemPricing> jsonList = new List<ItemPricing>();

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        foreach (JObject obj in json.Children<JObject>())
                        {
                            ItemPricing itemPricing = new ItemPricing();
                            try
                            {
                                itemPricing = obj.ToObject<ItemPricing>();
                                jsonList.Add(itemPricing);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertItemPricingAsync(jsonList);
                    }
                }
            }
            Progress = 70;
            IsProcessing(false);
        }

        public ICommand LoadItemCatCommand { get; }
        /// <summary>
        /// The first download in the Start of Day chain; Progress reaches 20 when it finishes
        /// without throwing.
        /// </summary>
        async Task LoadItemCat()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "itemCategories"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading item categories...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<ItemCategories> result = new List<ItemCategories>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            ItemCategories category = new ItemCategories();
                            try
                            {
                                category = obj.ToObject<ItemCategories>();
                                result.Add(category);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertItemCategories(result);
                    }
                }
            }
            Progress = 20;
            IsProcessing(false);
        }

        public ICommand LoadChainsCommand { get; }
        /// <summary>
        /// Downloads chains with the shared pattern; this step leaves Progress where it was.
        /// </summary>
        async Task LoadChains()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "chains"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading chains...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<Chains> result = new List<Chains>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            Chains chain = new Chains();
                            try
                            {
                                chain = obj.ToObject<Chains>();
                                result.Add(chain);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertChainsAsync(result);
                    }
                }
            }
            IsProcessing(false);
        }

        /// <summary>
        /// Downloads chain items with the shared pattern; this step leaves Progress where it was.
        /// </summary>
        async Task LoadChainItems()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "ChainItems"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading chain items...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<ChainItems> result = new List<ChainItems>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            ChainItems chainItem = new ChainItems();
                            try
                            {
                                chainItem = obj.ToObject<ChainItems>();
                                result.Add(chainItem);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertChainItemsAsync(result);
                    }
                }
            }
            IsProcessing(false);
        }

        /// <summary>
        /// Downloads departments with the shared pattern; this step leaves Progress where it was.
        /// </summary>
        async Task LoadDepts()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "depts"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading departments...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<Depts> result = new List<Depts>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            Depts dept = new Depts();
                            try
                            {
                                dept = obj.ToObject<Depts>();
                                result.Add(dept);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertDeptsAsync(result);
                    }
                }
            }
            IsProcessing(false);
        }

        /// <summary>
        /// Downloads open receivables with the shared pattern; this step leaves Progress where it
        /// was.
        /// </summary>
        async Task LoadOpenAR()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "openAR"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading open ar...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<OpenAR> result = new List<OpenAR>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            OpenAR openAR = new OpenAR();
                            try
                            {
                                openAR = obj.ToObject<OpenAR>();
                                result.Add(openAR);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertOpenARAsync(result);
                    }
                }
            }
            IsProcessing(false);
        }

        public ICommand LoadOrdersCommand { get; }
        /// <summary>
        /// Downloads the truck's orders and stores them as local sales headers and lines. It sends
        /// the route header and requires a stored control row; with none it shows an alert and
        /// downloads nothing. Orders already stored locally are dropped, unpriced lines are priced
        /// from the local items, each header's balance is totalled, and lines are linked to their
        /// new header ids before insert. LoadItems must therefore have run first.
        /// </summary>
        public async Task LoadOrders()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";

            List<Control> control = await App.ItemRepo.GetControlData();
            if (control.Count > 0)
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    client.DefaultRequestHeaders.Add("route", Settings.TruckCode);
                    client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                    client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                    using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "Orders"))
                    {
                        using (var content = response.Content)
                        {
                            Status = "Loading orders...";
                            var strContent = await content.ReadAsStringAsync();
                            // An empty body means no orders for this route, and the whole parse
                            // and insert is skipped.
                            if (strContent != "")
                            {
                                JArray json;
                                json = new JArray();
                                try
                                {
                                    json = JArray.Parse(strContent);
                                }
                                catch (Exception e1)
                                {
                                    var errmsg = e1.Message;
                                    strContent = strContent.Insert(0, "[");
                                    strContent += "]";
                                    json = JArray.Parse(strContent);
                                }

                                List<SlsHdr> slshdrList = new List<SlsHdr>();
                                List<SlsHdrDisplay> slshdrDisplayList = new List<SlsHdrDisplay>();

                                foreach (JObject obj in json.Children<JObject>())
                                {
                                    SlsHdr slshdr = new SlsHdr();
                                    SlsHdrDisplay orderdisplay = new SlsHdrDisplay();
                                    // Both conversions must succeed before either list gets the
                                    // entry, so slshdrList and slshdrDisplayList stay
                                    // index-aligned. The loops below pair them by position. Every
                                    // downloaded header is marked with Source "PC".
                                    try
                                    {
                                        slshdr = obj.ToObject<SlsHdr>();
                                        slshdr.Source = "PC";
                                        orderdisplay = obj.ToObject<SlsHdrDisplay>();
                                        slshdrList.Add(slshdr);
                                        slshdrDisplayList.Add(orderdisplay);
                                    }
                                    catch (Exception e1)
                                    {

                                    }
                                }

                                // Drops orders whose RefNo already has a local header, removing
                                // the same index from both lists. i steps back after a removal so
                                // the element that moved into that slot is checked too. With three
                                // orders where the first already exists, the second one moves to
                                // index 0 and is checked on the next pass.
                                for (var i = 0; i < slshdrList.Count; i++)
                                {
                                    if ((await App.ItemRepo.GetSlsHdrId(slshdrList[i].RefNo)).Count > 0)
                                    {
                                        slshdrList.RemoveAt(i);
                                        slshdrDisplayList.RemoveAt(i);
                                        i -= 1;
                                    }
                                }

                                for (var i = 0; i < slshdrDisplayList.Count; i++)
                                {
                                    var extPrice = 0.0;
                                    for (var j = 0; j < slshdrDisplayList[i].Lines.Count; j++)
                                    {
                                        // Only lines that arrive with ExtPrice 0 are priced here;
                                        // other lines keep the server's value. The item is looked
                                        // up by ItemId, and an item missing locally makes
                                        // itemSelected[0] throw.
                                        if (slshdrDisplayList[i].Lines[j].ExtPrice == 0)
                                        {
                                            List<Items> itemSelected = await App.ItemRepo.GetItemByItemIdAsync(slshdrDisplayList[i].Lines[j].ItemId);
                                            // Quantity is cases times case count plus loose units,
                                            // and the unit price is GrossPrice minus CentsOff.
                                            // With 2 cases of 12 plus 3 units at 1.50 less 0.10,
                                            // the line is 27 × 1.40 = 37.8 when Catch is "E". Any
                                            // other Catch value multiplies by StdWgt as well, so
                                            // with StdWgt 2.5 the line becomes 94.5.
                                            if (itemSelected[0].Catch == "E")
                                            {
                                                slshdrDisplayList[i].Lines[j].ExtPrice = (slshdrDisplayList[i].Lines[j].CaseOrdQty * slshdrDisplayList[i].Lines[j].CaseCnt + slshdrDisplayList[i].Lines[j].OrdQty) * (slshdrDisplayList[i].Lines[j].GrossPrice - slshdrDisplayList[i].Lines[j].CentsOff);
                                            }
                                            else
                                            {
                                                slshdrDisplayList[i].Lines[j].ExtPrice = (slshdrDisplayList[i].Lines[j].CaseOrdQty * slshdrDisplayList[i].Lines[j].CaseCnt + slshdrDisplayList[i].Lines[j].OrdQty) * (slshdrDisplayList[i].Lines[j].GrossPrice - slshdrDisplayList[i].Lines[j].CentsOff) * itemSelected[0].StdWgt;
                                            }
                                        }
                                        extPrice += slshdrDisplayList[i].Lines[j].ExtPrice;
                                    }
                                    // The header balance is the sum of all line prices, rounded
                                    // half away from zero to cents, and it is set on the header
                                    // that gets inserted.
                                    slshdrList[i].TrxBalance = Math.Round(extPrice, 2, MidpointRounding.AwayFromZero);
                                }

                                await App.ItemRepo.InsertSlsHdrTransAsync(slshdrList);

                                // The repository assigns header ids on insert, so each header is
                                // looked up again by RefNo. The first match's SlsHdrId is copied
                                // onto all of that order's lines before the lines are inserted.
                                for (var i = 0; i < slshdrDisplayList.Count; i++)
                                {
                                    List<SlsHdr> headers = await App.ItemRepo.GetSlsHdrId(slshdrList[i].RefNo);
                                    for (var j = 0; j < slshdrDisplayList[i].Lines.Count; j++)
                                    {
                                        slshdrDisplayList[i].Lines[j].SlsHdrId = headers[0].SlsHdrId;
                                    }
                                }

                                for (var i = 0; i < slshdrDisplayList.Count; i++)
                                {
                                    // Lines are inserted per order and passed that order's Type
                                    // along with them.
                                    await App.ItemRepo.InsertSlsLinTransAsync(slshdrDisplayList[i].Lines, slshdrDisplayList[i].Type);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile(@"GaltaroError.wav", "Error", "Please set your Truck Code in Settings before loading Settings.", ErrorOptions.TEXT);
            }

            IsProcessing(false);
        }
        public ICommand LoadPromotionsCommand { get; }
        /// <summary>
        /// Downloads promotions with the shared pattern; Progress reaches 90 only when it finishes
        /// without throwing.
        /// </summary>
        async Task LoadPromotions()
        {
            //Get all promotions info
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "Promotions"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading promotions...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<Promotions> result = new List<Promotions>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            Promotions promotion = new Promotions();
                            try
                            {
                                promotion = obj.ToObject<Promotions>();
                                result.Add(promotion);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertPromotionsAsync(result);



                    }
                }
            }
            Progress = 90;
            IsProcessing(false);
        }
    }
}
