using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    /// <summary>
    /// Asks for the delivery number whose dock file is imported as receive lines.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryNumberPopup : PopupPage
    {
        public DeliveryNumberPopup(InventoryLandingPageViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = new DeliveryNumberPopupViewModel(viewModel);
        }
    }
}
