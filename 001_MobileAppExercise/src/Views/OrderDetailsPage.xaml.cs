/*
 * Displays the sales lines of one order, lets the user delete a line after confirmation, and opens
 * a line-item view for the same order. The header id given to the constructor is kept so that the
 * refresh after a deletion and the edit navigation both target that order.
 */
using System;
namespace MobileAppExercise.Views {
 [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
 public partial class OrderDetailsPage : Xamarin.Forms.ContentPage {
  private MobileAppExercise.ViewModels.OrdersViewModel viewModel;
  private int slshdrId;
  public OrderDetailsPage(MobileAppExercise.ViewModels.OrdersViewModel viewModel, System.Collections.Generic.List<MobileAppExercise.Models.SlsLin> slslin, int slshdrId) {
   InitializeComponent();
   // The list first shows the caller's collection as given; a successful deletion later replaces
   // it with a fresh query result.
   OrderListView.ItemsSource = slslin;
   this.slshdrId = slshdrId;
   BindingContext = this.viewModel = viewModel;
  }
  protected override async void OnAppearing() {
   await App.ItemRepo.GetSlsHdrByIdAsync(slshdrId);
  }
  private void OrderListView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e) {  }
  private async void OnDeleteSwipeItemInvoked(object sender, System.EventArgs e) {
   var swipeItem = sender as Xamarin.Forms.SwipeItem;
   var line = swipeItem.BindingContext as MobileAppExercise.Models.SlsLin;
   if (await Xamarin.Forms.DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Confirmation", "Are you sure you want to delete " + line.Description + " from your order?", 2)) {
    // A returned count of zero or less is treated as failure, so the list is left unchanged and an
    // error is shown.
    if (App.ItemRepo.DeleteSlsLin(line.SlsLinId) > 0) {
     // Reloads all lines for the order from the repository instead of removing the item from the
     // current collection.
     OrderListView.ItemsSource = await App.ItemRepo.GetSlsLinAsync(slshdrId);
     await Xamarin.Forms.DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", line.Description + " was deleted from your order.", ErrorOptions.TEXT);
    } else {
     await Xamarin.Forms.DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error processing your request.", ErrorOptions.TEXT);
    }
   }
  }
  private async void btnEdit_Clicked(object sender, System.EventArgs e) {
   await Navigation.PushAsync(new LineItemView(slshdrId));
  }
 }
}
