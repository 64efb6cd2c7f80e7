/*
 * Collects the header of a new inventory transaction and passes it on. NextCommand hands the
 * page's Move the date as a yyyy-MM-dd string, the type code from
 * InventoryLineItemViewModel.TypeCode, and the delivery number, while BackCommand calls MoveBack.
 * Choosing a type shows or hides the delivery number field.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// Header of a new inventory transaction: type, date and (for receipts) the delivery number.
    /// </summary>
    public class NewInventoryViewModel : BaseViewModel
    {
        Views.NewInventoryPage page;
        string selectedTransactionType;
        DateTime trxDate;
        int invoiceRef;
        bool invoiceRefVisible;
        bool enabled;

        public NewInventoryViewModel(Views.NewInventoryPage page)
        {
            this.page = page;
            Enabled = true;
            // DateTime.Today has no time part, so the formatted date is just the calendar day.
            TrxDate = DateTime.Today;

            BackCommand = new Command(_ =>
            {
                page.MoveBack();
            });

            NextCommand = new Command(_ =>
            {
                // InvoiceRef is passed even while its field is hidden. It holds the last value
                // entered, or 0 if nothing was.
                page.Move(TrxDate.ToString("yyyy-MM-dd"), InventoryLineItemViewModel.TypeCode(SelectedTransactionType), InvoiceRef);
            });
        }

        public ICommand BackCommand { get; }
        public ICommand NextCommand { get; }

        public string SelectedTransactionType
        {
            get
            {
                return selectedTransactionType;
            }
            set
            {
                selectedTransactionType = value;
                OnPropertyChanged("SelectedTransactionType");
                // Only the exact text "Receive" shows the delivery number; any other type,
                // including null, hides it.
                InvoiceRefVisible = value == "Receive";
            }
        }

        public DateTime TrxDate
        {
            get
            {
                return trxDate;
            }
            set
            {
                trxDate = value;
                OnPropertyChanged("TrxDate");
            }
        }

        public int InvoiceRef
        {
            get
            {
                return invoiceRef;
            }
            set
            {
                invoiceRef = value;
                OnPropertyChanged("InvoiceRef");
            }
        }

        public bool InvoiceRefVisible
        {
            get
            {
                return invoiceRefVisible;
            }
            set
            {
                invoiceRefVisible = value;
                OnPropertyChanged("InvoiceRefVisible");
            }
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                OnPropertyChanged("Enabled");
            }
        }
    }
}
