/*
 * Displays a popup page whose XAML bindings resolve against a new InvPrintSequencePopupViewModel
 * built from whichever of two view models the caller passes.
 */
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvPrintSequencePopup : PopupPage
    {
        /// <summary>
        /// Leaves BindingContext unset, so the caller must assign one before the bindings resolve.
        /// </summary>
        public InvPrintSequencePopup()
        {
            InitializeComponent();
        }
        public InvPrintSequencePopup(InventoryViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = new InvPrintSequencePopupViewModel(viewModel);
        }
        public InvPrintSequencePopup(InventoryLandingPageViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = new InvPrintSequencePopupViewModel(viewModel);
        }
    }
}
