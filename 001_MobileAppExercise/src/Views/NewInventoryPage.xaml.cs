/*
 * Code-behind for a page that creates a new inventory transaction. The constructor binds a
 * NewInventoryViewModel that is given the page itself. The tap handlers either open a
 * transaction-type popup that receives both the page and the view model, or move focus to the date
 * control. MoveBack asks for confirmation before returning to the inventory route.
 */
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Services;
using MobileAppExercise.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewInventoryPage : ContentPage
    {
        NewInventoryViewModel viewModel;

        public string TransactionType;

        

        public NewInventoryPage()
        {
            InitializeComponent();           
            // The same view model instance becomes the BindingContext and is kept in the field, so
            // the popup works on the state the page displays.
            BindingContext = viewModel = new NewInventoryViewModel(this);
        }

        public async void MoveBack()
        {
            // Navigation happens only when the dependency-service alert returns true; otherwise
            // the page stays open.
            if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "Are you sure you want to go back?", 2))
            {
                // The leading "//" makes this an absolute Shell route rather than a push onto the
                // current stack.
                await Shell.Current.GoToAsync("//InventoryPage");
            }
           

        }

        private async void InventoryTransactionType_Tapped(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new InventoryTransactionsTypePopup(this, viewModel));
        }

        private void TrxDate_Tapped(object sender, EventArgs e)
        {
            // Forwards the tap to the trxDate control by giving it focus.
            trxDate.Focus();
        }

        private async void Next_Clicked(object sender, EventArgs e)
        {           
           
        }

        public async void Move(string trxDate, string type, int invoiceRef)
        {
        }

    }
}
