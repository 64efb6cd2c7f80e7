/*
 * Code-behind for the sync progress popup: it loads the compiled XAML layout and, when given a
 * SyncViewModel, makes it the source for every binding in that layout.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileAppExercise.Models;
using MobileAppExercise.Services;
using System.Net.NetworkInformation;
using Xamarin.Essentials;


namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncProgressPopup : PopupPage
    {
        /// <summary>
        /// Sets no BindingContext here, so the caller must supply one for the bindings to show
        /// data.
        /// </summary>
        public SyncProgressPopup()
        {
            InitializeComponent();
        }

        public SyncProgressPopup(ViewModels.SyncViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }
    }
}
