/*
 * Handles a transactions-changed notification by having the view model reload the transactions.
 */
using MobileAppExercise.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    public partial class TransactionsPage : ContentPage
    {
        void OnTransactionsChanged(object sender, string arg)
        {
            viewModel.LoadTransaction();
        }
	}
}
