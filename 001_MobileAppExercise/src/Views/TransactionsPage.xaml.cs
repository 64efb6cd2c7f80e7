/*
 * Code-behind for the transactions list page, which builds the list's templates, keeps it in sync
 * with its TransactionsViewModel and routes taps and swipes to popups, other pages or repository
 * updates through App.ItemRepo. Each time it appears it reloads the list, checks the device's
 * control data for a truck code and a first sync, then awaits a backup. Voiding reverses the stock
 * and customer balance a transaction took, and swipe-deleting is gated by printed state and
 * source. The page passes itself and its view model to cells and popups, which can then call its
 * public methods. EmailInvoice reads the SMTP settings and sender from the first control row and
 * attaches a PDF found in the download folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Xml.Serialization;
using FreshMvvm;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.ViewModels;
using Syncfusion.Pdf;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.Picker;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfPullToRefresh.XForms;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Serilog;
using Serilog.Events;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionsPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and shared with the popups, so their changes reach the same
        /// list state this page reloads.
        /// </summary>
        public TransactionsViewModel viewModel;

        /// <summary>
        /// Last ScrollY seen by Scrollview_Scrolled.
        /// </summary>
        double previousOffset;
        /// <summary>
        /// Highest ScrollY reached since the view was last back at the top; see
        /// ScrollView_Scrolled_1.
        /// </summary>
        double previousScrollPosition;

        int enterKeyPressCount;
        public TransactionsPage()
        {
            InitializeComponent();
            // The view model gets a reference to this page and becomes the binding context in one
            // step, so bindings and code share one instance.
            BindingContext = viewModel = new TransactionsViewModel(this);
            transactionsListView.GroupHeaderTemplate = CreateGroupHeaderTemplate();
            transactionsListView.RightSwipeTemplate = CreateDeleteSwipeTemplate();
            // Each cell template is handed this page as its root.
            transactionsListView.ItemTemplate = new DataTemplate(new TransactionCellTemplate { root = this }.LoadDataTemplate);
            // Any sender can post "RefreshTransactions" against Application.Current to make this
            // page reload its list; the string argument is ignored.
            MessagingCenter.Subscribe<System.Object, System.String>(Xamarin.Forms.Application.Current, "RefreshTransactions", (sender, arg) =>
            {

                viewModel.LoadTransaction();
            });
        }

        protected override async void OnAppearing()
        {
            viewModel.LoadTransaction();
            // Check is async void and not awaited, so it runs up to its first await and the backup
            // then starts while its alerts or navigation may still be pending.
            Check();
            await Backup.DoBackup();
        }

        /// <summary>
        /// Search bar visibility only changes once there are at least 9 transactions: it shows at
        /// the very top (ScrollY 0) and hides anywhere else, each after a 300 ms delay. The full
        /// transaction list is fetched on every scroll event to get that count.
        /// </summary>
        async void Scrollview_Scrolled(object sender, ScrolledEventArgs e)
        {
            var transactions = await App.ItemRepo.GetAllTransactions();

            if (transactions.Count >= 9)
            {
                if (e.ScrollY == 0)
                {
                    await Task.Delay(300);
                    viewModel.SearchVisible = true;
                }
                else
                {
                    await Task.Delay(300);
                    viewModel.SearchVisible = false;
                }
            }

            previousOffset = e.ScrollY;
        }

      

        /// <summary>
        /// With no control rows, the user is alerted and sent to Settings. With a row but no truck
        /// code, Settings opens without an alert. With a truck code but no LastSyncTime, the user
        /// is alerted and sent to the Sync page. Only the first control row is read.
        /// </summary>
        public async void Check()
        {
            var control = await App.ItemRepo.GetControlData();

            if (control.Count > 0)
            {
                if (control[0].TruckCode != null)
                {
                    if(control[0].LastSyncTime == null)
                    {
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "Last Sync Date: No initial sync.\n\nPlease run Start of Day from Sync page.", ErrorOptions.TEXT); 

                        if (control[0].LastSyncTime == null)
                        {
                            await Navigation.PushAsync(new Sync());
                        }
                    }
                }
                else
                {
                    await Navigation.PushAsync(new SettingsView());
                }
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "Please set your Truck Code in Settings before loading Settings.", ErrorOptions.TEXT);
                await Navigation.PushAsync(new SettingsView());
            }
        }

        /// <summary>
        /// The sales line balance and pick flag are both updated before the line item page opens,
        /// so that page loads the updated rows.
        /// </summary>
        public async void Pick(int slshdrId)
        {
            await App.ItemRepo.UpdateSlsLinBalance(slshdrId);
            await App.ItemRepo.UpdatePickFlag(slshdrId);

            await Navigation.PushAsync(new LineItemPage(slshdrId, true));
        }

        public async void PickInvoice(int slshdrId)
        {
            await Task.Delay(20);
            await Navigation.PushAsync(new LineItemPage(slshdrId, true));
        }

        public async void Edit(int slshdrId)
        {
            await Navigation.PushAsync(new NewTransactionPage(slshdrId));
        }

        public async void EditPayment(int slshdrId)
        {
            await Navigation.PushAsync(new PaymentPage(slshdrId));
        }

        /// <summary>
        /// Only the header id is passed on; the invoice page loads its own data.
        /// </summary>
        public async void View(SlsHdrDisplay transaction, List<SlsLin> slslin)
        {
            await Navigation.PushAsync(new InvoiceViewPage(transaction.SlsHdrId));
        }

        /// <summary>
        /// Voiding is marked first, and stock and balance are reversed only if the repository
        /// reports a changed row (voidFlag &gt; 0). The list is reloaded on either outcome.
        /// </summary>
        public async void VoidTransaction(SlsHdrDisplay transaction)
        {
            var voidFlag = await App.ItemRepo.VoidTransaction(transaction.SlsHdrId);

            if (voidFlag > 0)
            {
                var lines = await App.ItemRepo.GetSlsLinAsync(transaction.SlsHdrId);
                foreach (var line in lines)
                {
                    var itemQoh = await App.ItemRepo.GetTruckItemData(line.ItemId);
                    // Picked cases are converted to units and loose units added. Example:
                    // CasePickQty 2, CaseCnt 12, PickQty 3 gives 2*12+3 = 27 units back on the
                    // truck.
                    int qtyToAdd = (line.CasePickQty * line.CaseCnt) + line.PickQty;
                    // Net weight is returned. Example: GrossWgt 50.5 and Tare 0.5 add 50.0 to the
                    // truck weight.
                    double weightToAdd = line.GrossWgt - line.Tare;
                    // Reads the first truck item row for the item and writes back its on-hand
                    // quantity and weight plus the picked amounts.
                    await App.ItemRepo.UpdateTruckItem(line.ItemId, (itemQoh[0].totQoh + qtyToAdd), (itemQoh[0].totWeight + weightToAdd));
                }

                var slsHdr = await App.ItemRepo.GetSlsHdrById(transaction.SlsHdrId);
                // The header's TrxBalance is passed with the transaction's type and a true flag so
                // the customer's balance is adjusted for the void.
                await App.ItemRepo.UpdateCustomerBalance(slsHdr[0].TrxBalance, transaction.CustomerId, transaction.Type, true);

                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", $"Transaction #{transaction.RefNo} has been voided.", ErrorOptions.TEXT);
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", $"There was an error processing your request.", ErrorOptions.TEXT);
            }

            viewModel.LoadTransaction();
        }
      
        async void Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewTransactionPage());
        }

        private async void transactionsListView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            // Only the first newly selected item is used; anything that is not a SlsHdrDisplay
            // ends the handler.
            var transaction = e.AddedItems[0] as SlsHdrDisplay;

            if (transaction == null)
                return;

            var slslin = await App.ItemRepo.GetSlsLinAsync(transaction.SlsHdrId);

            if (transaction.Locked == 1)
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "Transaction is locked.", ErrorOptions.TEXT);
            }
            else if (transaction.Type == "I" || transaction.Type == "R")
            {
                await PopupNavigation.Instance.PushAsync(new InvoiceOptionsPopupView(transaction, slslin, this, viewModel), true);
            }
            else if (transaction.Type == "O")
            {
                await PopupNavigation.Instance.PushAsync(new OrderOptionsPopupView(transaction, slslin, this, viewModel), true);
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new PaymentOptionsPopupView(transaction, slslin, this, viewModel), true);
            }
            // Clears the selection after the popup is pushed, so the list does not keep the row
            // selected.
            transactionsListView.SelectedItem = null;
        }

        /// <summary>
        /// Printed transactions cannot be deleted unless they are orders, and PC-sourced ones never
        /// can; each refusal reloads the list to bring the swiped row back. The confirmation uses a
        /// type label, and an unknown type falls back to "Transaction".
        /// </summary>
        async private void transactionsListView_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            var transaction = e.ItemData as SlsHdrDisplay;

            if (transaction.PrtFlag == "Y" && transaction.Type != "O")
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "Cannot delete a printed transaction.", ErrorOptions.TEXT);
                viewModel.LoadTransaction();
            }
            else if(transaction.Source == "PC")
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "Cannot delete a transaction from PC.", ErrorOptions.TEXT);
                viewModel.LoadTransaction();
            }
            else
            {
                string transactionType = "Transaction";

                if (transaction.Type == "O")
                {
                    transactionType = "Order";
                }
                else if (transaction.Type == "I")
                {
                    transactionType = "Invoice";
                }
                else if (transaction.Type == "R")
                {
                    transactionType = "Return";
                }
                else if (transaction.Type == "P")
                {
                    transactionType = "Payment";
                }

                // Passing 2 instead of ErrorOptions.TEXT makes this a confirmation; the awaited
                // bool decides whether deletion proceeds.
                if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Confirmation", $"Are you sure you want to delete {transactionType} #{transaction.RefNo}?", 2))
                {
                    // The header is read before deletion because its TrxBalance is still needed
                    // for a payment's balance update once the row is gone.
                    var slsHdr = await App.ItemRepo.GetSlsHdrById(transaction.SlsHdrId);
                    if (await App.ItemRepo.DeleteTransactionAsync(transaction.SlsHdrId) > 0)
                    {
                        Log.Information("{@Transaction} deleted", transaction);

                        // Only payments adjust the customer balance on delete.
                        if (transactionType == "Payment")
                        {
                            await App.ItemRepo.UpdateCustomerBalance(slsHdr[0].TrxBalance, transaction.CustomerId, transaction.Type, true);
                        }

                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", $"{transactionType} #{transaction.RefNo} was deleted.", ErrorOptions.TEXT);
                    }
                    else
                    {
                        Log.Warning("Failed to delete {@Transaction}", transaction);
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", $"There was an error processing your request.", ErrorOptions.TEXT);
                    }
                }
                // Reloads whether the user confirmed, cancelled, or the delete failed, so the list
                // matches the store.
                viewModel.LoadTransaction();
            }
        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Searches with the view model's SearchText, not the event's new text value.
            viewModel.Searching(viewModel.SearchText);
        }

        /// <summary>
        /// Raises the stored position whenever the view scrolls further down. Scrolling up leaves
        /// it unchanged unless ScrollY rounds to 0 (for example 0.4), which resets it.
        /// </summary>
        void ScrollView_Scrolled_1(object sender, ScrolledEventArgs e)
        {
            if (previousScrollPosition < e.ScrollY)
            {
                previousScrollPosition = e.ScrollY;
            }
            else
            {
                if (System.Convert.ToInt16(e.ScrollY) == 0)
                {
                    previousScrollPosition = 0;
                }
            }
        }

        private async void Filter_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new TransactionsFilterPopup(viewModel), true);
        }

        private async void Sort_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new SortPopup(this));
        }

        /// <summary>
        /// Clears the sort descriptors first so only one sort applies. Any direction other than
        /// "asc" sorts descending, and sortBy must name a property of the listed items.
        /// </summary>
        public void Sort(string sortBy, string direction)
        {
            transactionsListView.DataSource.SortDescriptors.Clear();
            transactionsListView.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor
            {
                PropertyName = sortBy,
                Direction = direction == "asc" ? Syncfusion.DataSource.ListSortDirection.Ascending : Syncfusion.DataSource.ListSortDirection.Descending
            });
        }

        private bool IsValidEmail(string email)
        {
            string trimmedEmail = email.Trim();

            if (trimmedEmail.EndsWith("."))
            {
                return false;
            }

            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == trimmedEmail;
            }
            catch
            {
                return false;
            }            
        }

        /// <summary>
        /// Prompts with the customer's stored email prefilled. Cancel returns null and ends with
        /// false. An invalid address prompts again by calling itself, but this call still returns
        /// false whatever the retry does. Any exception, including a missing attachment or SMTP
        /// failure, is logged, shown as an error and returns false.
        /// </summary>
        private async Task<bool> EmailInvoice(string refNo, Customers customer)
        {
            try
            {
                var customerEmail = await DisplayPromptAsync($"Enter Customer's Email Address", "Send invoice to:", "OK", "Cancel", initialValue: customer.custEmail1);

                if (customerEmail == null)
                {
                    return false;
                }

                if (IsValidEmail(customerEmail))
                {
                    var control = await App.ItemRepo.GetControlData();
                    var supportEmail = "support@vendor.example";

                    // The CC address is the company email from control data when it is non-empty,
                    // otherwise the built-in default.
                    if (control[0].companyEmail != null && control[0].companyEmail != "")
                    {
                        supportEmail = control[0].companyEmail;
                    }

                    var message = new MimeMessage();
                    // The sender name comes from the control row's Name and the sender address
                    // from RptMailEmail, the same account used to authenticate below.
                    message.From.Add(new MailboxAddress(control[0].Name, control[0].RptMailEmail));
                    message.To.Add(new MailboxAddress(customer.Name, customerEmail));
                    message.Cc.Add(new MailboxAddress("", supportEmail));
                    message.Subject = $"Invoice {refNo}";

                    System.IO.DirectoryInfo downloadFolder = new DirectoryInfo(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "storage", "Download"));
                    var fullPath = "";

                    // Looks for files named "Invoice_<refNo>_…"; if several match, the last one
                    // enumerated wins.
                    if (downloadFolder.Exists)
                    {
                        foreach (var file in downloadFolder.GetFiles())
                        {
                            if (file.Name.StartsWith("Invoice_" + refNo + "_"))
                            {
                                fullPath = file.FullName;
                            }
                        }
                    }

                    // If nothing matched, fullPath is still empty and this read throws, which the
                    // catch reports as a send failure.
                    var bytes = File.ReadAllBytes(fullPath);

                    BodyBuilder bodyBuilder = new BodyBuilder();

                    bodyBuilder.TextBody = "Please see attached invoice from " + control[0].Name + ".";

                    // Attached under a fixed name, dropping whatever suffix the stored file had.
                    bodyBuilder.Attachments.Add("Invoice_" + refNo + ".pdf", bytes);

                    message.Body = bodyBuilder.ToMessageBody();

                    string response;

                    using (SmtpClient client = new SmtpClient())
                    {
                        // The port is stored as text and converted here; SecureSocketOptions.Auto
                        // lets MailKit choose the TLS mode for that port.
                        client.Connect(control[0].RptMailServer, Convert.ToInt32(control[0].RptMailPort), SecureSocketOptions.Auto);
                        client.Authenticate(control[0].RptMailEmail, control[0].RptMailPwd);
                        response = client.Send(message);

                        client.Disconnect(true);
                    }

                    // Send throws when the server refuses the message, so any reply it returns, in
                    // whatever wording, is the server's acceptance.
                    if (response != null)
                    {
                        // The sent PDF is deleted so a later email for the same reference number
                        // cannot pick up this file.
                        if (File.Exists(fullPath)) { File.Delete(fullPath); }

                        Log.Information("Invoice emailed to {EmailAddress} for {@Customer}", customerEmail, customer);
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Email sent to " + customer.Name + ".", ErrorOptions.TEXT);

                        return true;
                    }
                    else
                    {
                        Log.Warning("{StatusCode} Failed to email invoice to {EmailAddress} for {@Cutomer}", response, customerEmail, customer);
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", $"There was an error sending email.", ErrorOptions.TEXT);
                        return false;
                    }
                }
                else
                {
                    await EmailInvoice(refNo, customer);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error("{@Error} trying to email invoice", ex);
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error sending email.", ErrorOptions.TEXT);
                return false;
            }
        }

        /// <summary>
        /// Awaits CreateInvoicePdf with 0.
        /// </summary>
        async void Button_Clicked_1(object sender, EventArgs e) => await CreateInvoicePdf(0);
    }
}
