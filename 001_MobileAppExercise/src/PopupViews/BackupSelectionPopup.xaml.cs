using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackupSelectionPopup : PopupPage
    {
        private BackupSelectionPopupViewModel viewModel;

        public BackupSelectionPopup()
        {
            InitializeComponent();
            // Kept in a field so the radio handler writes to the bound view model.
            this.BindingContext = viewModel = new BackupSelectionPopupViewModel();
        }

        private void SfRadioButton_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            // Each button's Text is bound to its backup entry, so the checked button's text names
            // the selected backup; the button being unchecked names none.
            var button = sender as Syncfusion.XForms.Buttons.SfRadioButton;
            if (button.IsChecked)
                this.viewModel.SelectedBackup = button.Text;
        }
    }
}
