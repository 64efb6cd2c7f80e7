/*
 * Shows a sales header's lines in a list and lets the user delete a line by swiping it, after a
 * confirmation prompt that plays a sound. A confirmed, successful delete reloads the list from the
 * repository using the stored header id. The passed-in view model becomes the page's binding
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvoiceDetailsPage : ContentPage
    {
        OrdersViewModel viewModel;
        /// <summary>
        /// Kept so the list can be requeried after a delete.
        /// </summary>
        int slshdrId;
        public InvoiceDetailsPage(OrdersViewModel viewModel, List<SlsLin> slslin,int slshdrId)
        {
            InitializeComponent();

            // The first list is the caller's collection; later reloads replace it with repository
            // results.
            OrderListView.ItemsSource = slslin;
            this.slshdrId = slshdrId;
            BindingContext = this.viewModel = viewModel;
        }
        

        void OrderListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }

        async void OnDeleteSwipeItemInvoked(object sender, EventArgs e)
        {
            var item = sender as SwipeItem;
            var line = item.BindingContext as SlsLin;
            if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Confirmation", "Are you sure you want to delete " + line.Description + " from your order?", 2))
            {
                // A positive count means rows were deleted; zero or less takes the error branch.
                if(App.ItemRepo.DeleteSlsLin(line.SlsLinId) > 0)
                {
                    // Requerying shows the stored lines rather than removing the item locally.
                    OrderListView.ItemsSource = await App.ItemRepo.GetSlsLinAsync(slshdrId);
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", line.Description + " was deleted from your order.", ErrorOptions.TEXT);
                }
                else
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error processing your request.", ErrorOptions.TEXT);
                }
            }
        }
    }
}
