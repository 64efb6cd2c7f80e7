/*
 * Writes the customer picked in the popup straight into the new transaction page's field and its
 * view model's display text.
 */
using MobileAppExercise.Models;
using MobileAppExercise.Views;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// Hands the customer picked in CustomersPopupView back to the new transaction page.
    /// </summary>
    public class CustomersPopupViewModel : BaseViewModel
    {
        NewTransactionPage page;
        NewTransactionsPageViewModel newTransactionsPageViewModel;
        Customers selectedCustomer;

        public CustomersPopupViewModel(NewTransactionPage page, NewTransactionsPageViewModel viewModel)
        {
            this.page = page;
            newTransactionsPageViewModel = viewModel;
        }

        public Customers SelectedCustomer
        {
            get => selectedCustomer;
            set
            {
                selectedCustomer = value;

                // A null selection leaves the page's earlier customer and text in place.
                if (selectedCustomer != null)
                {
                    page.selectedCustomer = selectedCustomer;
                    // Display text is code, colon, name, e.g. "C100: Corner Store".
                    newTransactionsPageViewModel.SelectedCustomerText = selectedCustomer.CustomerCode + ": " + selectedCustomer.Name;
                }

                OnPropertyChanged("SelectedCustomer");
            }
        }
    }
}
