/*
 * Lists inventory transactions through an InventoryViewModel that the page creates and binds to,
 * and sends the user on to related pages. Tapping a row looks up that row's item and opens a
 * line-item page with the row's details. Both delete paths, a swipe item and the end of a list
 * swipe, ask for confirmation, delete through App.ItemRepo, report the result and then reload the
 * view model. MoveBack chooses the transfer page or the line-item page from a flag set in the
 * constructor. When the page disappears, the view model is unsubscribed from "RefreshInv"
 * messages.
 */
using System;
using System.Collections.Generic;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryPage : ContentPage
    {
        MobileAppExercise.ViewModels.InventoryViewModel viewModel;
        /// <summary>
        /// Set only in the constructor; MoveBack reads it to pick the transfer page when true and
        /// the line-item page when false.
        /// </summary>
        bool bTransfers;

        // Shell builds the page from its route, which needs a constructor without parameters.
        public InventoryPage() : this(false)
        {
        }

        public InventoryPage(bool Transfers = false)
        {
            InitializeComponent();
            bTransfers = Transfers;

            // The view model receives this page instance and is also the XAML binding source, so
            // both names refer to the same object.
            BindingContext = viewModel = new MobileAppExercise.ViewModels.InventoryViewModel(this);
        }

        public void RefreshTransactions()
        {
            viewModel.Init();
        }

        public async void MoveBack()
        {
            if (bTransfers == false)
            {
                await Navigation.PushAsync(new InventoryLineItemPage(), false);
            }
            else
            {
                await Navigation.PushAsync(new InventoryTransferPage(), false);
            }
        }

        public async void MoveToLandingPage()
        {
            await Shell.Current.GoToAsync("//InventoryLandingPage");
        }

        async void OnDeleteSwipeItemInvoked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            var invTrx = swipeItem.BindingContext as Models.InvTrxDisplay;

            // The deletion runs only when this prompt returns true.
            if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", $"Are you sure you want to delete inventory transaction?",2))
            {
                int res = await App.ItemRepo.DeleteInvTrx(invTrx);
                // DeleteInvTrx counts as successful only when it returns a positive number; zero
                // or a negative number shows the error alert.
                if (res > 0)
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Inventory transaction was deleted.",ErrorOptions.TEXT);
                }
                else
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error processing your request.",ErrorOptions.TEXT);
                }
            }

            // This reload runs whether or not the user confirmed, so the list is reloaded even
            // after a cancel.
            viewModel.Init();
        }



        async void NewInventoryTransaction_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new NewInventoryPage());
        }

        async void inventoryListView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            // Only the first added item is used; if it is not an InvTrxDisplay, the cast yields
            // null and the handler returns without navigating.
            var inventory = e.AddedItems[0] as Models.InvTrxDisplay;
            if (inventory == null)
                return;

            // The first item returned for the row's ItemId is passed to the line-item page with
            // the row's date, type and invoice reference.
            List<Models.Items> ItemInfo = await App.ItemRepo.GetItemByItemIdAsync(inventory.ItemId);
            await Navigation.PushAsync(new InventoryLineItemPage(inventory.TrxDate, inventory.Type, inventory.InvoiceRef, inventory, ItemInfo[0]));
        }

        async void transactionsListView_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            var invTrx = e.ItemData as Models.InvTrxDisplay;

            // Same confirm, delete, report and reload flow as OnDeleteSwipeItemInvoked, started
            // when a list swipe ends and using the swiped row's data.
            if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", $"Are you sure you want to delete inventory transaction?", 2))
            {
                int res = await App.ItemRepo.DeleteInvTrx(invTrx);
                if (res > 0)
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Inventory transaction was deleted.", ErrorOptions.TEXT);
                }
                else
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error processing your request.", ErrorOptions.TEXT);
                }
            }

            viewModel.Init();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Removes the view model's subscription to "RefreshInv" messages sent by App with a
            // string argument, so the page no longer gets refreshes once it is hidden.
            MessagingCenter.Unsubscribe<App, string>(viewModel, "RefreshInv");
        }

        void transactionsListView_ScrollStateChanged(object sender, ScrollStateChangedEventArgs e)
        {
        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
