/*
 * Supplies the transaction types the popup lists when a new inventory line is started; the list
 * stays null until TransactionTypeSet is called.
 */
using MobileAppExercise.Models;
using System.Collections.ObjectModel;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// The inventory transaction types offered when entering a line.
    /// </summary>
    public class InventoryTransactionsTypePopupViewModel : BaseViewModel
    {
        Views.NewInventoryPage page;
        NewInventoryViewModel newInventoryViewModel;
        ObservableCollection<InventoryTransaction> transactionType;

        /// <summary>
        /// The parameterless constructor leaves the page and view model null.
        /// </summary>
        public InventoryTransactionsTypePopupViewModel()
        {
        }

        public InventoryTransactionsTypePopupViewModel(Views.NewInventoryPage page, NewInventoryViewModel newInventoryViewModel)
        {
            this.page = page;
            this.newInventoryViewModel = newInventoryViewModel;
        }

        /// <summary>
        /// The popup compares these texts exactly.
        /// </summary>
        public void TransactionTypeSet()
        {
            // These names must match InventoryLineItemViewModel.TypeCode, e.g. "Physical Count"
            // maps to "P"; only three of the five types it knows are offered, and the transfer
            // types are left out.
            TransactionType = new ObservableCollection<InventoryTransaction>
            {
                new InventoryTransaction { Type = "Receive" },
                new InventoryTransaction { Type = "Adjustment" },
                new InventoryTransaction { Type = "Physical Count" }
            };
        }

        public ObservableCollection<InventoryTransaction> TransactionType
        {
            get
            {
                return transactionType;
            }
            set
            {
                transactionType = value;
                OnPropertyChanged("TransactionType");
            }
        }
    }
}
