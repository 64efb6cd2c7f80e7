/*
 * Code-behind for the admin page, which binds a fresh AdminViewModel and closes any open popup
 * when the page appears. Reactivation empties the local item table, clears and saves the stored
 * activation code, then pushes a new LoginPage. Choosing an entry in the log picker writes one
 * fixed sample Serilog event.
 */
using System;

using Serilog;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileAppExercise.ViewModels;



namespace MobileAppExercise.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminPage : ContentPage
    {
        public AdminPage()
        {
            InitializeComponent();
            // Each page instance gets its own view model, so XAML bindings resolve against new
            // state.
            this.BindingContext = new AdminViewModel();
        }

        protected override async void OnAppearing()
        {
            // Closes the topmost popup, animated, whenever this page appears with one open.
            if (PopupNavigation.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
        }

        async void btnReactivate_Clicked(System.Object sender, EventArgs e)
        {
            await App.ItemRepo.ClearDb(); //clean dl home table
            Application.Current.Properties["activationCode"] = null;
            // Writes the cleared key to storage now, rather than relying on a later lifecycle
            // save.
            await Application.Current.SavePropertiesAsync();
            await Navigation.PushAsync(new LoginPage());
        }

        void logPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            string txt = logPicker.SelectedItem.ToString();
            // Indexes 0 to 4 each write one hard-coded structured event; index 2, for example,
            // logs Transaction "Transactions", SlsHdrId 1 and RefNo "465350". Any other index logs
            // nothing.
            switch(logPicker.SelectedIndex)
            {
                case 0: Log.Information("{App} launched", "App"); break;
                case 1: Log.Information("Entered {Page} page", "Transactions"); break;
                case 2: Log.Information("New {Transaction} {SlsHdrId} RefNo {RefNo} created", "Transactions", 1, "465350"); break;
                case 3: Log.Information("{Item} {ItemCode} {ItemDesc} added", "Item Added", "102", "Deluxe Baby HAM"); break;
                case 4: Log.Information("Invoice {Printed}", "printed"); break;
                default: break;
            }
        }
    }
}
