/*
 * Shows the settings form, bound to a SettingsViewModel that keeps a reference to this page so it
 * can call Saved, which switches Shell to the transactions route. The buttons push the printer
 * pairing page or open an admin login popup that is given this page.
 */
using System;
using MobileAppExercise.PopupViews;
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage
    {
        SettingsViewModel viewModel;

        public SettingsView()
        {
            InitializeComponent();
            BindingContext = viewModel = new SettingsViewModel();
            viewModel.page = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.Init();
        }

        /// <summary>
        /// Called by the view model once the settings are stored.
        /// </summary>
        public async void Saved()
        {
            // The leading "//" makes this an absolute Shell route.
            await Shell.Current.GoToAsync("//TransactionsPage");
        }

        async void Printer_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PrintPage());
        }

        async void Admin_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new AdminLoginPopup(this), true);
        }
    }
}
