/*
 * Supplies the two transfer directions that the transfer type popup lists. TransactionTypeSet
 * fills TransactionType with one InventoryTransaction for each direction, and the setter raises a
 * change notice so that a bound list refreshes.
 */
using MobileAppExercise.Models;
using System.Collections.ObjectModel;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// The transfer directions offered when entering a transfer line.
    /// </summary>
    public class InventoryTransfersTypePopupViewModel : BaseViewModel
    {
        ObservableCollection<InventoryTransaction> transactionType;

        /// <summary>
        /// The popup compares these texts exactly.
        /// </summary>
        public void TransactionTypeSet()
        {
            // Each call replaces the whole collection instead of adding to it, so calling it twice
            // still leaves exactly two entries.
            TransactionType = new ObservableCollection<InventoryTransaction>
            {
                new InventoryTransaction { Type = "Transfer Out" },
                new InventoryTransaction { Type = "Transfer In" }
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
