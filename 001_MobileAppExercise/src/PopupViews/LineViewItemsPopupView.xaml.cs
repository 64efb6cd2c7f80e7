/*
 * Shows a popup of sales lines for the line-item screen, where the user picks a line to load back
 * into the shared LineItemViewModel or swipes a line to delete it. The constructor keeps the given
 * view model for the handlers and wraps it in a LineViewItemsPopupViewModel as binding context.
 * Selecting a line loads its item by code into the view model and closes the popup. Deleting asks
 * for confirmation, calls DeleteItem and reports the result through the IDisplayAlert dependency
 * service.
 */
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LineViewItemsPopupView : PopupPage
    {
        /// <summary>
        /// The handlers write into this instance, which the calling screen also holds, so it sees
        /// the selection after the popup closes.
        /// </summary>
        private LineItemViewModel lineItemViewModel;
        public LineViewItemsPopupView(LineItemViewModel viewModel)
        {
            InitializeComponent();
            lineItemViewModel = viewModel;
            BindingContext = new LineViewItemsPopupViewModel(viewModel);
        }
        private async void Close_Clicked(object sender, EventArgs e)
        {
            // Focus returns to the search entry on the line-item page before the popup is popped.
            lineItemViewModel.lineItemPage.SearchFocus();
            await PopupNavigation.Instance.PopAsync();
        }
        private async void transactionListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selectedLine = e.SelectedItem as MobileAppExercise.Models.SlsLin;
            // Null when the selection is cleared or the item is not an SlsLin, and in both cases
            // nothing happens.
            if (selectedLine == null) { return; }


            // LineType 0 maps to false, and any other value, such as 1, maps to true.
            if (selectedLine.LineType == 0)
            { lineItemViewModel.LineType = false; }
            else { lineItemViewModel.LineType = true; }

            MobileAppExercise.Models.Items item = new Models.Items();
            // Takes the first result of the item lookup by ItemCode.
            item = (await App.ItemRepo.GetItemByItemCodeAsync(selectedLine.ItemCode))[0];
            NavigationPage lineItemPage = new NavigationPage();

            lineItemViewModel.SelectItem = item;
            lineItemViewModel.searchItem = item;
            lineItemViewModel.EntryItemVisible = false;
            await PopupNavigation.RemovePageAsync(this);
        }
        private async void Complete_Clicked(object sender, EventArgs e)
        {
            
        }
        private async void OnDeleteSwipeItemInvoked(object sender, EventArgs e)
        {
            SwipeItem item = sender as SwipeItem;
            var line = item.BindingContext as MobileAppExercise.Models.SlsLin;
           
               // answer is true only when the user confirms the delete.
               var answer = await DependencyService.Get<IDisplayAlert>(DependencyFetchTarget.GlobalInstance).DisplayErrorPlayAudioFile("GaltaroError.wav", "Confirmation", "Are you sure you want to delete " + line.ItemDisplay + "?", 2);
                if (answer == true)
                {
                   var count = await lineItemViewModel.DeleteItem(line);
                    // A count above zero closes the popup after the success alert; otherwise the
                    // error alert shows and the popup stays open.
                    if (count > 0)
                    {
                        await DependencyService.Get<IDisplayAlert>(DependencyFetchTarget.GlobalInstance).DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Item " + line.ItemDisplay + " was deleted.", ErrorOptions.TEXT);
                    await PopupNavigation.RemovePageAsync(this);
                }
                    else
                    {
                        await DependencyService.Get<IDisplayAlert>(DependencyFetchTarget.GlobalInstance).DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error processing your request.", ErrorOptions.TEXT);

                    }
                }
            
        }

        private void ItemHeader_Tapped(object sender, EventArgs e)
        {
          
        }
    }


}
