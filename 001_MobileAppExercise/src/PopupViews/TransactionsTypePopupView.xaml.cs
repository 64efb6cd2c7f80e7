/*
 * Popup listing the strings in Transaction.TypeArray. Picking one writes the same type to the
 * owning NewTransactionPage and its view model, then closes with animation. Cancel closes without
 * touching either. Page and view model are held from the constructor, so the popup must be created
 * for the page it reports to.
 */
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    /// <summary>
    /// Picks the type of a new transaction: Order, Invoice, Return or Payment.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionsTypePopupView : PopupPage
    {
        NewTransactionPage page;
        NewTransactionsPageViewModel viewModel;

        public TransactionsTypePopupView(NewTransactionPage page, NewTransactionsPageViewModel viewModel)
        {
            InitializeComponent();
            this.page = page;
            this.viewModel = viewModel;
            // A fresh Transaction is created only to read its TypeArray as the list's items.
            transactionTypesListView.ItemsSource = new Transaction().TypeArray;
        }

        async void transactionTypesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var type = e.SelectedItem as string;

            // A null or non-string selection is ignored and the popup stays open.
            if (type == null)
            {
                return;
            }

            // Page and view model are both set, so either one can be read afterwards for the
            // chosen type.
            page.TransactionType = type;
            viewModel.SelectedTransactionType = type;
            await PopupNavigation.Instance.PopAsync(true);
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
