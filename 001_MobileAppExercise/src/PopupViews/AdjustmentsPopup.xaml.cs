/*
 * Shows a popup page whose XAML bindings resolve against an AdjustmentsPopupViewModel, built from
 * whichever of two inventory view models the caller passes in.
 */
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdjustmentsPopup : PopupPage
    {
        public AdjustmentsPopup(InventoryViewModel inventoryViewModel)
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so the bindings the XAML just created resolve
            // against this view model.
            BindingContext = new AdjustmentsPopupViewModel(inventoryViewModel);
        }

        public AdjustmentsPopup(InventoryLandingPageViewModel invLandingPageViewModel)
        {
            InitializeComponent();
            BindingContext = new AdjustmentsPopupViewModel(invLandingPageViewModel);
        }

    }
}
