using System.Linq;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    public class ReviewViewModel : BaseViewModel
    {
        /*
         * Pages and viewModel to access properties and command methods from other pages.
         * 
         * reviewPage to access ReviewPage.xaml.cs to going back a page.
         * lineItemPage to access LineItemPage.xaml.cs to update LineItemPage.
         * lineItemViewModel to access LineItemViewModel.cs to access lineItemViewModel.Pick() that does the pick transaction.
         */

        public LineItemViewModel lineItemViewModel { get; set; }
        private readonly ReviewPage reviewPage;
        private readonly LineItemPage lineItemPage;

        
        //Use in binding on the UI pages to show what and how many items user have selected inbetween UI.
        #region Bindings
        private bool invoiceVisible;
        public bool InvoiceVisible
        {
            get { return invoiceVisible; }
            set { invoiceVisible = value; OnPropertyChanged("InvoiceVisible"); }
        }

        private bool orderVisible;
        public bool OrderVisible
        {
            get { return orderVisible; }
            set { orderVisible = value; OnPropertyChanged("OrderVisible"); }
        }

        private string refNo;
        public string RefNo
        {
            get { return refNo; }
            set { refNo = value; OnPropertyChanged("RefNo"); }
        }

        private string customerName;
        public string CustomerName
        {
            get { return customerName; }
            set { customerName = value; OnPropertyChanged("CustomerName"); }
        }

        private string transactionType;
        public string TransactionType
        {
            get { return transactionType; }
            set { transactionType = value; OnPropertyChanged("TransactionType"); }
        }

        private bool weight;
        public bool Weight
        {
            get { return weight; }
            set { weight = value; OnPropertyChanged("Weight"); }
        }

        private int _slshdrId;
        public int slshdrId
        {
            get { return _slshdrId; }
            set { _slshdrId = value; 
                var task = Task.Run(async () => transaction = new ObservableCollection<SlsLin>(await App.ItemRepo.GetSlsLinAsync(_slshdrId))); task.Wait();
                OnPropertyChanged("slshdrId"); }
        }

        private ObservableCollection<SlsLin> _transaction;
        public ObservableCollection<SlsLin> transaction
        {
            get { return _transaction; }
            set { _transaction = value; OnPropertyChanged("transaction"); }
        }

        private double totalExtPrice;
        public double TotalExtPrice
        {
            get { return totalExtPrice; }
            set { totalExtPrice = value;
                if (TransactionType == "O")
                {
                    TotalExtPriceDisplay = "Est: " + string.Format("{0:C}", totalExtPrice);
                }
                else
                {
                    TotalExtPriceDisplay = "Tot: " + string.Format("{0:C}", totalExtPrice);
                } 
                OnPropertyChanged("TotalExtPrice"); }
        }

        private string totalExtPriceDisplay;
        public string TotalExtPriceDisplay
        {
            get { return totalExtPriceDisplay; }
            set { totalExtPriceDisplay = value; OnPropertyChanged("TotalExtPriceDisplay"); }
        }

        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set { searchText = value; OnPropertyChanged("SearchText"); }
        }

        private bool printing;
        public bool Printing
        {
            get { return printing; }
            set { printing = value; OnPropertyChanged("Printing"); }
        }

        private double opacity;
        public double Opacity
        {
            get { return opacity; }
            set { opacity = value; OnPropertyChanged("Opacity"); }
        }
        #endregion

        #region Constructors
        public ReviewViewModel(int slshdrId, LineItemViewModel lineItemViewModel, ReviewPage reviewPage, LineItemPage lineItemPage)
        {
            Opacity = 1;
            this.slshdrId = slshdrId;
            this.lineItemViewModel = lineItemViewModel;
            this.reviewPage = reviewPage;
            this.lineItemPage = lineItemPage;

            BackCommand = new Command(() => Back());
            SearchingCommand = new Command(() => Searching(searchText));
            PickCommand = new Command(() => Pick());
            PrintCommand = new Command(() => Print());

            //Loads the invoice lines before the header totals them.
            Task.Run(async () => transaction = new ObservableCollection<SlsLin>(await App.ItemRepo.GetSlsLinAsyncInvoices(slshdrId))).Wait();

            LoadHeader(slshdrId);
        }

        public ReviewViewModel(int slshdrId, LineItemViewModel lineItemViewModel, ObservableCollection<SlsLin> underShippedItems, ReviewPage reviewPage, LineItemPage lineItemPage)
        {
            Opacity = 1;
            this.slshdrId = slshdrId;
            this.lineItemViewModel = lineItemViewModel;
            this.reviewPage = reviewPage;
            this.lineItemPage = lineItemPage;

            BackCommand = new Command(() => Back());
            SearchingCommand = new Command(() => Searching(searchText));
            PickCommand = new Command(() => Pick());
            PrintCommand = new Command(() => Print());

            //Shows only the items that were shipped short.
            transaction = underShippedItems;

            LoadHeader(slshdrId);
        }

        //Reads the sales header to fill in type, customer, reference no. and the total of the lines.
        private void LoadHeader(int slshdrId)
        {
            var slshdr = new List<SlsHdrDisplay>();
            var task = Task.Run(async () => slshdr = new List<SlsHdrDisplay>(await App.ItemRepo.GetSlsHdrByIdAsync(slshdrId))); task.Wait();

            TransactionType = slshdr[0].Type;
            CustomerName = slshdr[0].Name;

            switch (TransactionType)
            {
                case "I":
                    RefNo = "Invoice: " + slshdr[0].RefNo;
                    break;
                case "R":
                    RefNo = "Invoice: " + slshdr[0].RefNo;
                    break;
                case "O":
                    RefNo = "Order: " + slshdr[0].RefNo;
                    break;
                case "P":
                    RefNo = "Payment: " + slshdr[0].RefNo;
                    break;
            }

            if (TransactionType == "I" || TransactionType == "R")
            {
                InvoiceVisible = true;
            }
            else if (TransactionType == "O")
            {
                OrderVisible = true;
            }

            if (transaction != null)
            {
                foreach (var trx in transaction)
                {
                    if (trx.LineType == 1 && TransactionType == "I")
                    {
                        TotalExtPrice -= trx.ExtPrice;
                    }
                    else
                    {
                        TotalExtPrice += trx.ExtPrice;
                    }
                }
            }
        }
        #endregion

        //Go back to LineItemPage
        #region Command
        public ICommand BackCommand { get; }
        private void Back()
        {
            reviewPage.MoveBack();
        }

        /// <summary>
        /// Does two things, first it is used for getting entire database of sales line. This is used when user searches and no text is in
        /// the entry box that it resets.
        /// Second it gets filtered when user searches.
        /// </summary>
        public ICommand SearchingCommand { get; }
        private void Searching(string text)
        {
            //If they type in text.
            if(!string.IsNullOrEmpty(text))
            {
                //To get entire database of sales line
                var task = Task.Run(async () => transaction = new ObservableCollection<SlsLin>(await App.ItemRepo.GetSlsLinAsync(slshdrId))); task.Wait();

                //To get filtered result. Search by description and item code.
                transaction = new ObservableCollection<SlsLin>(transaction.Where(w => w.ItemDisplay.ToLower().Contains(text.ToLower()) || w.ItemCode.ToString().Contains(text)));
            }
            //If they don't type in anything it resets the entire list so no items are hidden and they will see entire database.
            else
            {
                //To get entire database of sales line
                var task = Task.Run(async () => transaction = new ObservableCollection<SlsLin>(await App.ItemRepo.GetSlsLinAsync(slshdrId))); task.Wait();
            }
        }

        /// <summary>
        /// Use lineItemViewModel to access Pick() inside LineItemViewModel.cs to do the pick transaction.
        /// </summary>
        public ICommand PickCommand { get; }

        private void Pick()
        {
            lineItemViewModel.Pick();
        }

        /// <summary>
        /// Prints after the user approves and answers that they want to print out the transaction.
        /// </summary>
        public ICommand PrintCommand { get; }

        public async void Print()
        {
            //If control data prompts for signature and transtype is not O it shows Signature pop up and it asks for signature.
            var control = await App.ItemRepo.GetControlData();
            if (control[0].SignatureRequired && transactionType != "O")
                await PopupNavigation.Instance.PushAsync(new SignaturePopup(slshdrId, TransactionType, lineItemPage, false));

            //Else if control data doesn't prompt for signature.
            else
            {
                //Asks user if they want to print transaction.
                var answer = await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Attention", "Would you like to print transaction?", 2);

                //If user says yes then it prints and then goes to transaction page.
                if (answer)
                {
                    Printing = true;
                    Opacity = 0.2;

                    await MobileAppExercise.Print.PrintTransaction(lineItemPage, slshdrId, transactionType);

                    MobileAppExercise.Print.printCopy = true;
                    MobileAppExercise.Print.msgCount = 0;

                    await Shell.Current.GoToAsync("//TransactionsPage");
                }
            }
        }
        #endregion

        /// <summary>
        /// Does the constructor job but because user can go back to create a new transaction after they
        /// approved transaction and before they transmit it needs to be refreshed so it doesn't show the same old items and
        /// Total, Types and Reference no.
        /// </summary>
        #region UpdateTransaction
        public async void UpdateTransaction(int slshdrId)
        {
            //For transaction index list so a list won't be empty.
            var task = Task.Run(async () => transaction = new ObservableCollection<SlsLin>(await App.ItemRepo.GetSlsLinAsync(slshdrId))); task.Wait();

            /*
             * For calculating subtotal. If it is invoice and line have a return type then it removes it
             * because you can't return more than what the customer have bought.
             */
            TotalExtPrice = 0;
            if (transaction != null)
            {
                foreach (var trx in transaction)
                {
                    if (trx.LineType == 1 && transactionType == "I")
                    {
                        TotalExtPrice -= trx.ExtPrice;
                    }
                    else
                    {
                        TotalExtPrice += trx.ExtPrice;
                    }

                }
            }

            //For updating database so that it reflects the changes that was made here on pick screen.
            await App.ItemRepo.UpdateTrxBalance(slshdrId, TotalExtPrice);
        }
        #endregion
    }
}
