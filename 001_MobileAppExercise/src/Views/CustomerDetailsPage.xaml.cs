/*
 * Shows a customer's details bound to a view model and lets one button toggle six entry fields
 * between read-only viewing and editing. The button's text holds the mode: a click while it reads
 * EDIT unlocks the fields, and the next click locks them again, shows an alert with a sound
 * through the platform IDisplayAlert service, and then opens a new page for the same view model.
 */
using MobileAppExercise.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinPrintStation;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerDetailsPage : ContentPage
    {
        CustomerViewModel viewModel;

        public CustomerDetailsPage(CustomerViewModel viewModel)
        {
            InitializeComponent();
            // The field keeps the view model so that the save branch can hand it to the next page.
            BindingContext = this.viewModel = viewModel;
        }

        private async void Edit_Clicked(object sender, EventArgs e)
        {
            // The label is the only mode state, so this string must match the one set when the
            // fields are locked again.
            if(btnEdit.Text == "EDIT")
            {
                customerCode.IsReadOnly = false;
                address.IsReadOnly = false;
                city.IsReadOnly = false;
                state.IsReadOnly = false;
                zip.IsReadOnly = false;
                phone.IsReadOnly = false;
                customerCode.Focus();
                btnEdit.Text = "SAVE";
                btnEdit.BackgroundColor = Color.FromHex("#6ee96e");
            } else
            {
                int success = 0;
                btnEdit.Text = "EDIT";
                btnEdit.BackgroundColor = Color.DarkGray;
                customerCode.IsReadOnly = true;
                address.IsReadOnly = true;
                city.IsReadOnly = true;
                state.IsReadOnly = true;
                zip.IsReadOnly = true;
                phone.IsReadOnly = true;
                if (success > 0)
                {
                    // display a success message and play audio file
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Your changes have been saved.");
                } else
                {
                    // display an error message and play audio file
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error processing your request.");
                }
                // This pushes a new page on top rather than going back, so the earlier page stays
                // on the navigation stack.
                await Navigation.PushAsync(new CustomerDetailsPage(viewModel));
            }
        }
    }
}
