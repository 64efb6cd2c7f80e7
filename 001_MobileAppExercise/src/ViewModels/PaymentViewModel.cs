/*
 * Shows and edits the payments of one transaction and keeps the customer's balance and the
 * transaction's balance in step with them. The constructor starts an unawaited load of the
 * transaction header, its customer and its payment list. Save either inserts a new payment or
 * updates the one chosen through SetFields, then moves the customer balance through the
 * repository. After a successful save it reloads the customer, recomputes the transaction balance
 * from the stored payments and refreshes the list. PrintPayment and Exit end on the transactions
 * page, either after printing or through the signature popup.
 */
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using Rg.Plugins.Popup.Services;
using Serilog;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// The payments of one payment transaction. Each payment saved takes its amount off the
    /// customer's balance; the transaction's balance is the sum of its payments.
    /// </summary>
    public class PaymentViewModel : BaseViewModel
    {
        /// <summary>
        /// The transaction header id that every load, insert and balance update in this view model
        /// is keyed on.
        /// </summary>
        readonly int slshdrId;
        readonly Views.PaymentPage page;
        /// <summary>
        /// Formats amounts as US dollars whatever the device culture is, so 1234.5 becomes
        /// "$1,234.50".
        /// </summary>
        readonly CultureInfo usCulture = CultureInfo.GetCultureInfo("en-US");
        /// <summary>
        /// Null while adding a payment. SetFields sets it so that Save updates that row, and
        /// ClearFields resets it to null.
        /// </summary>
        SlsPay editingSlsPay;

        /// <summary>
        /// Result of the customer lookup. Only the first entry is used, and Save does nothing while
        /// this is null or empty.
        /// </summary>
        List<Customers> customer;
        string customerName;
        string customerBalanceDisplay;
        double customerBalance;
        string selectedPaymentType;
        string payType;
        string checkNum;
        bool checkNumEnabled;
        string docNo;
        double payAmount;
        IEnumerable<SlsPay> slsPay;
        bool toggled;
        double opacity;
        bool printing;

        public PaymentViewModel(int slshdrId, Views.PaymentPage page)
        {
            this.slshdrId = slshdrId;
            this.page = page;

            // PayType holds the stored code and SelectedPaymentType holds the popup text. Setting
            // one does not update the other, so they are always set as a pair, as SetFields does.
            PayType = "C";
            SelectedPaymentType = "CASH";
            CheckNumEnabled = false;
            Opacity = 1;
            Printing = false;

            BackCommand = new Command(() => page.MoveBack());
            ExitCommand = new Command(() => Exit());
            PrintCommand = new Command(() => PrintPayment());
            SaveCommand = new Command(() => Save());
            // Flips the sign of the entered amount, so 25 becomes -25 and back again. Save treats
            // a negative amount like any other nonzero one.
            PayAmountSignCommand = new Command(() => PayAmount = -PayAmount);

            // Init is async void and is not awaited, so the constructor returns before any data is
            // loaded. Save's guard on Customer covers a save made before the load finishes.
            Init();
        }

        async void Init()
        {
            var transaction = await App.ItemRepo.GetSlsHdrById(slshdrId);
            // When no header is found, the customer fields stay empty, but the payment list is
            // still loaded below.
            if (transaction.Count > 0)
            {
                await LoadCustomer(transaction[0].CustomerId);
            }
            LoadSlsPay();
        }

        async Task LoadCustomer(int customerId)
        {
            // The customer is read again on every call, so the balance shown after Save is the one
            // the repository now holds.
            Customer = await App.ItemRepo.GetItemCustomerByIdAsync(customerId);
            if (Customer.Count > 0)
            {
                CustomerName = Customer[0].Name;
                // Setting CustomerBalance also rebuilds CustomerBalanceDisplay.
                CustomerBalance = Customer[0].Balance;
            }
        }

        public async void LoadSlsPay()
        {
            SlsPay = await App.ItemRepo.GetSlsPayBySlshdrId(slshdrId);
        }

        /// <summary>
        /// Stores the sum of the transaction's payments as its balance.
        /// </summary>
        public async Task UpdateTrxBalance()
        {
            // Reads the payments from the repository rather than from SlsPay, so a payment saved a
            // moment ago is counted. For example, payments of 40 and -10 store a balance of 30.
            var payments = await App.ItemRepo.GetSlsPayBySlshdrId(slshdrId);
            await App.ItemRepo.UpdateTrxBalance(slshdrId, payments.Sum(x => x.PayAmt));
        }

        /// <summary>
        /// Puts a payment of the list in the entry fields; the next save changes that payment
        /// instead of adding one.
        /// </summary>
        public void SetFields(SlsPay payment)
        {
            editingSlsPay = payment;
            PayType = payment.PayType;
            // Any code other than "K" is shown as CASH.
            SelectedPaymentType = payment.PayType == "K" ? "CHECK" : "CASH";
            CheckNumEnabled = payment.PayType == "K";
            // A check number of 0 is shown blank, so the entry does not display "0".
            CheckNum = payment.CheckNum == 0 ? "" : payment.CheckNum.ToString();
            DocNo = payment.DocNo;
            PayAmount = payment.PayAmt;
        }

        void ClearFields()
        {
            // PayType and SelectedPaymentType are left as they are, so the next payment keeps the
            // last type chosen.
            editingSlsPay = null;
            CheckNum = "";
            DocNo = "";
            PayAmount = 0;
        }

        async void Save()
        {
            // Enter on an empty amount saves nothing.
            if (PayAmount == 0 || Customer == null || Customer.Count == 0)
            {
                return;
            }

            // A blank or non-numeric check number parses to 0, which SetFields shows as blank.
            int.TryParse(CheckNum, out int checkNumInt);
            // The formatted amount is stored with the payment, for example 42.5 as "$42.50".
            string payAmtDisplay = PayAmount.ToString("C2", usCulture);
            int customerId = Customer[0].CustomerId;
            int result;

            // Edit mode updates the chosen row in place and keeps its line number.
            if (editingSlsPay != null)
            {
                result = await App.ItemRepo.UpdateSlsPay(editingSlsPay.SlsPayId, PayType, PayAmount, DocNo, checkNumInt, payAmtDisplay);
                if (result > 0)
                {
                    Log.Information("Payment changed {@SlsPay} to {PayAmt}", editingSlsPay, PayAmount);
                    // The balance is called twice: first with the payment's previous amount and
                    // true, then with the new amount and false. The second call is the same one an
                    // added payment makes.
                    await App.ItemRepo.UpdateCustomerBalance(editingSlsPay.PayAmt, customerId, "P", true);
                    await App.ItemRepo.UpdateCustomerBalance(PayAmount, customerId, "P", false);
                }
            }
            else
            {
                var payments = await App.ItemRepo.GetSlsPayBySlshdrId(slshdrId);
                int lineNum = payments.Count == 0 ? 1 : payments.Max(x => x.LineNum) + 1;
                var payment = new SlsPay(slshdrId, lineNum, PayType, PayAmount, DocNo, checkNumInt, payAmtDisplay);
                result = await App.ItemRepo.InsertSlsPay(payment);
                if (result > 0)
                {
                    Log.Information("Payment added {@SlsPay}", payment);
                    await App.ItemRepo.UpdateCustomerBalance(PayAmount, customerId, "P", false);
                }
            }

            // This order matters. The customer reload shows the new balance, UpdateTrxBalance sums
            // after the write, the list refreshes, and ClearFields returns the page to add mode
            // before focus is set.
            if (result > 0)
            {
                await LoadCustomer(customerId);
                await UpdateTrxBalance();
                LoadSlsPay();
                ClearFields();
                page.SetFocus();
            }
            else
            {
                Log.Error("Failed to save payment for SlsHdrId {SlsHdrId}", slshdrId);
                // On failure the entry fields and editingSlsPay are kept, so the same save can be
                // retried.
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an issue processing your request.", ErrorOptions.TEXT);
            }
        }

        /// <summary>
        /// Prints the receipt (with a signature first when the settings require one), then goes
        /// back to the transaction list.
        /// </summary>
        async void PrintPayment()
        {
            // Without a control row the signature step is skipped and the user goes straight to
            // the print prompt.
            var control = await App.ItemRepo.GetControlData();
            if (control.Count > 0 && control[0].SignatureRequired)
            {
                // In this branch the method itself neither prints nor navigates. It passes the
                // transaction id, the type "P" and the page to the popup.
                await PopupNavigation.Instance.PushAsync(new SignaturePopup(slshdrId, "P", page, false));
            }
            else if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Attention", "Would you like to print payment?", 2))
            {
                // Dims the page and raises Printing until the print call returns.
                Processing(true);
                await MobileAppExercise.Print.PrintPayment(slshdrId, page, false);
                Processing(false);
                // Navigation happens only after printing. Declining the prompt leaves the user on
                // this page.
                await Shell.Current.GoToAsync("//TransactionsPage");
            }
        }

        async void Exit()
        {
            // With the toggle on, leaving depends on PrintPayment: declining its prompt keeps the
            // user here.
            if (Toggled)
            {
                PrintPayment();
            }
            else
            {
                await Shell.Current.GoToAsync("//TransactionsPage");
            }
        }

        public void Processing(bool processing)
        {
            Printing = processing;
            // The page is shown at 30% opacity while busy and at full opacity otherwise.
            Opacity = processing ? 0.3 : 1;
        }

        public ICommand BackCommand { get; }
        public ICommand ExitCommand { get; }
        public ICommand PrintCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand PayAmountSignCommand { get; }

        public List<Customers> Customer
        {
            get => customer;
            set
            {
                customer = value;
                OnPropertyChanged(nameof(Customer));
            }
        }

        public string CustomerName
        {
            get => customerName;
            set
            {
                customerName = value;
                OnPropertyChanged(nameof(CustomerName));
            }
        }

        public double CustomerBalance
        {
            get => customerBalance;
            set
            {
                customerBalance = value;
                OnPropertyChanged(nameof(CustomerBalance));
                // Every balance change also produces the label text, for example "Balance:
                // $15.00".
                CustomerBalanceDisplay = "Balance: " + value.ToString("C2", usCulture);
            }
        }

        public string CustomerBalanceDisplay
        {
            get => customerBalanceDisplay;
            set
            {
                customerBalanceDisplay = value;
                OnPropertyChanged(nameof(CustomerBalanceDisplay));
            }
        }

        public string SelectedPaymentType
        {
            get => selectedPaymentType;
            set
            {
                selectedPaymentType = value;
                OnPropertyChanged(nameof(SelectedPaymentType));
            }
        }

        /// <summary>
        /// C for cash, K for check.
        /// </summary>
        public string PayType
        {
            get => payType;
            set
            {
                payType = value;
                OnPropertyChanged(nameof(PayType));
            }
        }

        public string CheckNum
        {
            get => checkNum;
            set
            {
                checkNum = value;
                OnPropertyChanged(nameof(CheckNum));
            }
        }

        public bool CheckNumEnabled
        {
            get => checkNumEnabled;
            set
            {
                checkNumEnabled = value;
                OnPropertyChanged(nameof(CheckNumEnabled));
            }
        }

        public string DocNo
        {
            get => docNo;
            set
            {
                docNo = value;
                OnPropertyChanged(nameof(DocNo));
            }
        }

        public double PayAmount
        {
            get => payAmount;
            set
            {
                payAmount = value;
                OnPropertyChanged(nameof(PayAmount));
            }
        }

        /// <summary>
        /// Replaced as a whole by LoadSlsPay, which raises a single change notification for the
        /// list.
        /// </summary>
        public IEnumerable<SlsPay> SlsPay
        {
            get => slsPay;
            set
            {
                slsPay = value;
                OnPropertyChanged(nameof(SlsPay));
            }
        }

        /// <summary>
        /// Print the receipt on Exit.
        /// </summary>
        public bool Toggled
        {
            get => toggled;
            set
            {
                toggled = value;
                OnPropertyChanged(nameof(Toggled));
            }
        }

        public double Opacity
        {
            get => opacity;
            set
            {
                opacity = value;
                OnPropertyChanged(nameof(Opacity));
            }
        }

        public bool Printing
        {
            get => printing;
            set
            {
                printing = value;
                OnPropertyChanged(nameof(Printing));
            }
        }
    }
}
