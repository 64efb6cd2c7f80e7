/*
 * Shows an order's line items in a popup and lets the user pick one or delete one, acting on the
 * LineItemViewModel passed in by the opening page. The list binds to a LineViewItemsPopupViewModel
 * built around that same view model, while the handlers write results straight back to the
 * original. Choosing a line looks up its item by code and hands it to the view model before the
 * popup closes. Closing, and a successful delete, give focus back to the opening page's search.
 */
using System;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Models;
using Syncfusion.DataSource.Extensions;
using Xamarin.Essentials;
using Syncfusion.ListView.XForms;

namespace MobileAppExercise.PopupViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LineViewItemsPopupViewOrder : PopupPage
	{
        /// <summary>
        /// Kept so the handlers can write results back to the opening page's view model and refocus
        /// its search field.
        /// </summary>
        private LineItemViewModel lineItemViewModel { get; set; }

		public LineViewItemsPopupViewOrder (LineItemViewModel viewModel)
		{
			InitializeComponent ();
            lineItemViewModel = viewModel;

            this.BindingContext = new LineViewItemsPopupViewModel(viewModel);
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            // Runs before the pop so focus lands on the opening page's search field once the popup
            // is gone.
            lineItemViewModel.lineItemPage.SearchFocus();

            await PopupNavigation.Instance.PopAsync();
            
        }

        private async void transactionListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selectedItem = e.SelectedItem as SlsLin;
            // A null or non-SlsLin selection does nothing.
            if (selectedItem == null) return;

            Items item = new Items();
            // Uses the first item returned for the line's item code.
            item = (await App.ItemRepo.GetItemByItemCodeAsync(selectedItem.ItemCode))[0];

            NavigationPage nav = new NavigationPage();
            // The same looked-up item becomes both the selected item and the search item.
            lineItemViewModel.SelectItem = item;
            lineItemViewModel.searchItem = item;

            // Removes this specific popup instance, animated, rather than whatever sits on top of
            // the popup stack.
            await PopupNavigation.RemovePageAsync(this, true);
        }
        private async void Complete_Clicked(object sender, EventArgs e)
        {

            
        }
        private async void OnDeleteSwipeItemInvoked(object sender, EventArgs e)
        {
            var item = sender as SwipeItem;
            // The item is the MenuItem being swiped
            var line = item.BindingContext as SlsLin;


            bool answer = await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Confirmation", "Are you sure you want to delete " + line.ItemDisplay + "?", 2);

            if (answer)
			{
                
              
                // Only a positive result from DeleteItem counts as success; otherwise an error
                // alert shows and the popup stays open.
                if(await lineItemViewModel.DeleteItem(line) > 0)
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Item " + line.ItemDisplay + " was deleted.", ErrorOptions.TEXT);

                    lineItemViewModel.lineItemPage.SearchFocus();

                    await PopupNavigation.Instance.PopAsync();
                }
                else
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error processing your request.", ErrorOptions.TEXT);

                }
            }
        }

        private void sortPicker_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
    }
}
