/*
 * Lets the user pick an inventory transfer direction for a transfer page. The main constructor
 * keeps the calling page and its view model. OnAppearing has the popup's own view model fill the
 * type list. Picking an item writes "Transfer Out" or "Transfer In" to the caller's view model,
 * closes the popup and focuses the page's entry, while Cancel only closes it.
 */
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryTransfersTypePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        InventoryTransferPage page;
        InventoryTransfersViewModel invTransferViewModel;
        InventoryTransfersTypePopupViewModel viewModel;
        public string selectedType = "";
        public InventoryTransfersTypePopup()
        {
            InitializeComponent();
           
        }

        public InventoryTransfersTypePopup(InventoryTransferPage page, InventoryTransfersViewModel invTransferViewModel)
        {
            selectedType = "";
            InitializeComponent();
            this.page = page;
            this.invTransferViewModel = invTransferViewModel;
            // The list binds to the popup's own view model; the caller's view model is written
            // only when an item is picked.
            this.BindingContext = viewModel = new InventoryTransfersTypePopupViewModel();

        }

        protected override void OnAppearing()
        {
            viewModel.TransactionTypeSet();

        }
        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        private async void transferTypesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selected = e.SelectedItem as InventoryTransaction;
            // Any other type leaves the caller's selection as it was but still closes the popup.
            if(selected.Type == "Transfer Out")
            {
                invTransferViewModel.SelectedTransactionType = "Transfer Out";
            }
            else if(selected.Type == "Transfer In")
            {
                invTransferViewModel.SelectedTransactionType = "Transfer In";
            }

            // The page's entry takes focus only after the popup has finished closing.
            await PopupNavigation.Instance.PopAsync();
            page.EntryFocus();
        }
    }
}
