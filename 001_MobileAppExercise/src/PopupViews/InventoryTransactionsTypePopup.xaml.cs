/*
 * Lets the user pick an inventory transaction type from a popup list and hands the choice back to
 * the page that opened it. Which constructor was used decides where the choice goes: the
 * NewInventoryPage pair or the InventoryLineItemPage pair of fields. Selecting a list item writes
 * the type to that view model and closes the popup, and the "Receive" type first asks for a
 * delivery number.
 */
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class InventoryTransactionsTypePopup : PopupPage
    {
        public string selectedType = "";
        NewInventoryPage pageNew;
        InventoryLineItemPage page;
        /// <summary>
        /// Only one of these two view models is set, depending on the constructor; a null
        /// invLineItemViewModel is what routes a selection to newInventoryViewModel.
        /// </summary>
        NewInventoryViewModel newInventoryViewModel;
        InventoryLineItemViewModel invLineItemViewModel;
        InventoryTransactionsTypePopupViewModel viewModel;
        public InventoryTransactionsTypePopup()
        {
            InitializeComponent();
        }
        public InventoryTransactionsTypePopup(NewInventoryPage page, NewInventoryViewModel newInventoryViewModel)
        {
            selectedType = "";
            InitializeComponent();
            pageNew = page;
            this.newInventoryViewModel = newInventoryViewModel;
            // This popup view model receives the opening page and its view model.
            BindingContext = viewModel = new InventoryTransactionsTypePopupViewModel(page, newInventoryViewModel);
        }
        public InventoryTransactionsTypePopup(InventoryLineItemPage page, InventoryLineItemViewModel invLineItemViewModel)
        {
            selectedType = "";
            InitializeComponent();
            this.page = page;
            this.invLineItemViewModel = invLineItemViewModel;
            // The popup view model is built here without the page or line item view model.
            BindingContext = viewModel = new InventoryTransactionsTypePopupViewModel();
        }
        protected override void OnAppearing()
        {
            // Runs each time the popup appears, before any item can be selected.
            viewModel.TransactionTypeSet();
        }
        async void Cancel_Clicked(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        async void transactionTypesListView_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {

            // The as cast yields null if the selected item is not an InventoryTransaction.
            var transactionType = e.SelectedItem as Models.InventoryTransaction;

            // Opened from NewInventoryPage, the choice goes to its view model.
            if (invLineItemViewModel == null)
            {
                newInventoryViewModel.SelectedTransactionType = transactionType.Type;
                await PopupNavigation.Instance.PopAsync();
                return;
            }

            if (transactionType.Type == "Receive")
            {
                invLineItemViewModel.SelectedTransactionType = "Receive";
                // A cancelled prompt or non-numeric text fails to parse, so invoiceRef becomes 0;
                // for example "12a" stores 0.
                int.TryParse(await DisplayPromptAsync("Delivery Number", "",  keyboard:Keyboard.Numeric,cancel: "Cancel", accept: "OK"), out var invoiceRef);
              invLineItemViewModel.invoiceRef = invoiceRef;
            }
            else if (transactionType.Type == "Adjustment")
            {
               invLineItemViewModel.SelectedTransactionType = "Adjustment";
            }

            else if (transactionType.Type == "Physical Count")
            {
                invLineItemViewModel.SelectedTransactionType = "Physical Count";
            }

            // Other type strings leave SelectedTransactionType unchanged but still close the popup
            // and focus the entry.
            await PopupNavigation.Instance.PopAsync();
            page.EntryFocus();
        }

    }
}
