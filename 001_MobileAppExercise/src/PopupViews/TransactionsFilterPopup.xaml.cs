/*
 * Popup sharing the caller's TransactionsViewModel as its binding context. Each button ends with a
 * PopAsync. Apply and Reset write SelectedFilter and call LoadTransaction before closing, so the
 * list under the popup is already refreshed when it disappears. Close changes nothing.
 */
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    /// <summary>
    /// Bottom sheet that narrows the transactions list to one kind (orders, invoices, returns,
    /// payments, incomplete, completed invoices or voided).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionsFilterPopup : PopupPage
    {
        TransactionsViewModel viewModel;

        public TransactionsFilterPopup(TransactionsViewModel viewModel)
        {
            this.viewModel = viewModel;
            BindingContext = viewModel;
            // The picker is preset only after InitializeComponent, because the XAML-defined
            // filterPicker exists only from that point.
            InitializeComponent();
            filterPicker.SelectedItem = viewModel.SelectedFilter;
        }

        private async void Apply_Clicked(object sender, EventArgs e)
        {
            // With nothing picked, the current filter is kept but the list is still reloaded.
            if (filterPicker.SelectedItem != null)
            {
                viewModel.SelectedFilter = filterPicker.SelectedItem.ToString();
            }
            viewModel.LoadTransaction();
            await PopupNavigation.Instance.PopAsync();
        }

        private async void Reset_Clicked(object sender, EventArgs e)
        {
            // "All" is the reset value, written before reloading so the full list is fetched.
            viewModel.SelectedFilter = "All";
            viewModel.LoadTransaction();
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Closes without changing the filter or reloading.
        /// </summary>
        private async void Close_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
