using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewBHItemPage : ContentPage {
        public NewBHItemPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Builds an Items record from the entry fields and inserts it through App.ItemRepo. It
        /// then reports the outcome with an alert and a sound from the IDisplayAlert dependency
        /// service.
        /// </summary>
        async void Save_Clicked(object sender, System.EventArgs e) {
            var item = new Items();
            item.ItemCode = entryItemCode.Text;
            item.Description = entryDesc.Text;
            // Parsed with the current culture; null text gives 0, while empty or non-numeric text
            // shows an error before anything is inserted.
            try {
                item.StdWgt = System.Convert.ToDouble(entryStdWgt.Text);
                item.Price1 = System.Convert.ToDouble(entryPrice.Text);
            } catch (System.FormatException) {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "Please enter a number for the weight and the price.");
                // Returning here keeps an item with unparsed numbers out of the repository.
                return;
            }

            int id = await App.ItemRepo.InsertItemAsync(item);

            // Only a positive result from the insert counts as success; zero or a negative value
            // takes the error branch.
            if (id > 0) {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeSuccess.wav", "Success", $"{entryDesc.Text} has been added to your items.");
                // Opens the details page for the item just saved, wrapped in a new view model.
                // This page stays beneath it on the navigation stack.
                await Navigation.PushAsync(new BHItemDetailsPage(new BHItemsViewModel(item)));
            } else {
                // Nothing navigates or clears the entries here, so the user stays on the form with
                // their input.
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "There was an error processing your request.");
            }
        }
    }
}
