/*
 * Code-behind for an item list page. It creates one view model as the page's binding context and
 * shares it with the filter popup. Tapping a row reloads the full item by id and opens a details
 * page. Deleting, from either a context menu or a swipe, asks for confirmation through a
 * dependency-service alert, then deletes through App.ItemRepo and reports success or error.
 */
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Models = MobileAppExercise.Models;
using Rg.Plugins.Popup.Extensions;
using MobileAppExercise.PopupViews;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BHItemsPage : ContentPage
    {
        /// <summary>
        /// Handed to the filter popup, so choices made there change the same instance this page
        /// binds to.
        /// </summary>
        private BHItemsViewModel viewModel;

        public BHItemsPage()
        {
            InitializeComponent();
            // Sets the field and BindingContext in one statement so the bindings and the handlers
            // share one view model.
            BindingContext = this.viewModel = new BHItemsViewModel();
        }

        private async void itemsList_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // ItemData is a display row, not the stored item; taps on rows of any other type are
            // ignored.
            var row = e.ItemData as Models.ItemsDisplay;
            if (row == null)
                return;
            // The row carries only an ItemId, so the full record is fetched and the first result
            // is used.
            var item = (await App.ItemRepo.GetItemByItemIdAsync(row.ItemId))[0];

            // The details page gets its own view model built around the loaded item, not the
            // list's instance.
            await Navigation.PushAsync(new BHItemDetailsPage(new BHItemsViewModel(item)));
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewBHItemPage());
        }

        async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        async void OnDelete(object sender, EventArgs e)
        {
            var menuItem = (MenuItem)sender;
            // The context-menu path takes the item from the menu item's CommandParameter.
            Models.Items itemToDelete = (Models.Items)menuItem.CommandParameter;

            if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Confirmation", "Are you sure you want to delete this item?", 2))
            {
                // Only a result greater than zero counts as success; for example 1 shows the
                // success alert, while 0 shows the error alert.
                if (await App.ItemRepo.DeleteItemAsync(itemToDelete) > 0)
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeSuccess.wav", "Success", itemToDelete.Description + " was deleted.", ErrorOptions.TEXT);
                    // On success a new list page is pushed rather than this one being refreshed.
                    await Navigation.PushAsync(new BHItemsPage());
                }
                else
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "There was an error processing your request.", ErrorOptions.TEXT);
                    return;
                }
            }
        }

        private async void OnDeleteSwipeItemInvoked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            // The swipe path takes the item from the swipe item's BindingContext; the remaining
            // steps match OnDelete.
            Models.Items itemToDelete = swipeItem.BindingContext as Models.Items;

            if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Confirmation", "Are you sure you want to delete this item?", 2))
            {
                if (await App.ItemRepo.DeleteItemAsync(itemToDelete) > 0)
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeSuccess.wav", "Success", itemToDelete.Description + " was deleted.", ErrorOptions.TEXT);
                    await Navigation.PushAsync(new BHItemsPage());
                }
                else
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "There was an error processing your request.", ErrorOptions.TEXT);
                    return;
                }
            }
        }

        private async void Filter_Clicked(object sender, EventArgs e)
        {
            // When a category is already selected, it is passed so the popup opens with it.
            if (viewModel.SelectedItemCategory == null)
                await PopupNavigation.Instance.PushAsync(new ItemsFilterPopup(viewModel));
            else
                await PopupNavigation.Instance.PushAsync(new ItemsFilterPopup(viewModel, viewModel.SelectedItemCategory));
        }
    }
}
