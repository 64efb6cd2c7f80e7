/*
 * Fills the header page for a new or edited sales transaction. The one-argument constructor starts
 * blank with placeholder texts. The edit constructor locks type and customer, asks the page to set
 * its font, and starts LoadTransaction without awaiting it, so the fields fill once the repository
 * answers. LoadTransaction maps the stored one-letter type to display text, hands that text and
 * the customer to the page, and copies ship date, PO and comments into bound properties.
 */
using MobileAppExercise.Models;
using MobileAppExercise.Views;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// Backs the new/edit transaction header page: type, customer, ship date, PO and comments.
    /// When editing, type and customer are locked and the ship date can change only while the
    /// transaction is unprinted or is an order.
    /// </summary>
    public class NewTransactionsPageViewModel : BaseViewModel
    {
        NewTransactionPage page;
        string pageTitle;
        bool enabled = true;
        /// <summary>
        /// The placeholder stays when an edited transaction's type letter is not one of the four
        /// mapped in LoadTransaction.
        /// </summary>
        string selectedTransactionType = "-- Select --";
        string selectedCustomerText = "-- Select --";
        IEnumerable<Customers> customers;
        bool shipDateEnabled = true;
        /// <summary>
        /// A new transaction keeps today's date unless the page changes it. An edited one keeps it
        /// when the stored date does not parse.
        /// </summary>
        DateTime shipDate = DateTime.Today;
        string po;
        string comments;
        string btnText;

        public NewTransactionsPageViewModel(NewTransactionPage page)
        {
            this.page = page;
            PageTitle = "New Transaction";
            BtnText = "\uf061";
            BackCommand = new Command(() => page.MoveBack());
        }

        public NewTransactionsPageViewModel(int slshdrId, NewTransactionPage page)
        {
            this.page = page;
            PageTitle = "Edit Transaction";
            BtnText = "\uf00c";
            Enabled = false;
            BackCommand = new Command(() => page.MoveBack());
            page.SetFontFamily();
            LoadTransaction(slshdrId);
        }

        public ICommand BackCommand { get; }

        async void LoadTransaction(int slshdrId)
        {
            // The header being edited is the first row of the lookup.
            var transaction = (await App.ItemRepo.GetSlsHdrByIdAsync(slshdrId))[0];

            // A letter with no case leaves SelectedTransactionType unchanged.
            switch (transaction.Type)
            {
                case "O":
                    SelectedTransactionType = "Order";
                    break;
                case "I":
                    SelectedTransactionType = "Invoice";
                    break;
                case "R":
                    SelectedTransactionType = "Return";
                    break;
                case "P":
                    SelectedTransactionType = "Payment";
                    break;
            }
            // The page receives the display text, not the stored letter.
            page.TransactionType = SelectedTransactionType;

            var customer = await App.ItemRepo.GetItemCustomerByIdAsync(transaction.CustomerId);
            // With no customer row, the page's selectedCustomer and the customer text keep their
            // earlier values.
            if (customer.Count > 0)
            {
                page.selectedCustomer = customer[0];
                SelectedCustomerText = customer[0].CustomerCode + ": " + customer[0].Name;
            }

            // A printed invoice (PrtFlag "Y", type "I") locks the date. A printed order stays
            // editable, as does any unprinted transaction.
            ShipDateEnabled = transaction.PrtFlag != "Y" || transaction.Type == "O";
            if (DateTime.TryParse(transaction.ShipDate, out DateTime date))
            {
                ShipDate = date;
            }
            PO = transaction.PO;
            Comments = transaction.Comments;
        }

        #region Accessors
        public string PageTitle
        {
            get => pageTitle;
            set
            {
                pageTitle = value;
                OnPropertyChanged("PageTitle");
            }
        }

        /// <summary>
        /// False while editing: the type and customer of a saved transaction cannot change.
        /// </summary>
        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        public string SelectedTransactionType
        {
            get => selectedTransactionType;
            set
            {
                selectedTransactionType = value;
                OnPropertyChanged("SelectedTransactionType");
            }
        }

        public string SelectedCustomerText
        {
            get => selectedCustomerText;
            set
            {
                selectedCustomerText = value;
                OnPropertyChanged("SelectedCustomerText");
            }
        }

        public IEnumerable<Customers> Customers
        {
            get => customers;
            set
            {
                customers = value;
                OnPropertyChanged("Customers");
            }
        }

        public bool ShipDateEnabled
        {
            get => shipDateEnabled;
            set
            {
                shipDateEnabled = value;
                OnPropertyChanged("ShipDateEnabled");
            }
        }

        public DateTime ShipDate
        {
            get => shipDate;
            set
            {
                shipDate = value;
                OnPropertyChanged("ShipDate");
            }
        }

        public string PO
        {
            get => po;
            set
            {
                po = value;
                OnPropertyChanged("PO");
            }
        }

        public string Comments
        {
            get => comments;
            set
            {
                comments = value;
                OnPropertyChanged("Comments");
            }
        }

        /// <summary>
        /// The confirm button's FontAwesome glyph: an arrow for a new transaction, a check when editing.
        /// </summary>
        public string BtnText
        {
            get => btnText;
            set
            {
                btnText = value;
                OnPropertyChanged("BtnText");
            }
        }
        #endregion
    }
}
