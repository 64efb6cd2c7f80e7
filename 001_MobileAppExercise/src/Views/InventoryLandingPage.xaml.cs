/*
 * Landing page whose buttons push other pages or a popup. It builds one view model, hands it this
 * page, and shares that same instance with the delivery-number popup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileAppExercise.ViewModels;
using MobileAppExercise.PopupViews;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryLandingPage : ContentPage
    {
        /// <summary>
        /// Kept in a field so the popup gets the same instance that serves as the binding context.
        /// </summary>
        InventoryLandingPageViewModel viewModel;

        public InventoryLandingPage()
        {
            InitializeComponent();
            // The view model receives this page, so it can reach members such as
            // MoveToInventoryPage.
            BindingContext = viewModel = new InventoryLandingPageViewModel(this);
        }

        async void Transactions_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Views.InventoryLineItemPage());
        }

        async void Transfers_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Views.InventoryTransferPage());
        }

        /// <summary>
        /// Public, unlike the click handlers, so it can be called from outside the page.
        /// </summary>
        public async void MoveToInventoryPage()
        {
            await Navigation.PushAsync(new Views.InventoryPage(false));
        }

        async void DockInterface_Clicked(object sender, EventArgs e)
        {
            // Uses the plugin's popup stack instead of Navigation, so the popup overlays this page
            // rather than replacing it.
            await PopupNavigation.Instance.PushAsync(new DeliveryNumberPopup(viewModel));
        }
    }
}
