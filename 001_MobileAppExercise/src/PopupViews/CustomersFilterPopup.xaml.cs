/*
 * Popup page for choosing a customer chain. It binds to its own popup view model, built from the
 * caller's customer view model. When the popup closes, it writes the chosen chain back to that
 * caller.
 */
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.ComboBox;
using System;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomersFilterPopup : PopupPage
    {
        CustomerViewModel viewModel;
        CustomersFilterPopupViewModel vm;

        public CustomersFilterPopup()
        {
            InitializeComponent();
        }

        public CustomersFilterPopup(CustomerViewModel viewModel)
        {
            this.viewModel = viewModel;
            // The binding context is set before InitializeComponent, so the XAML bindings resolve
            // against the popup view model as the controls are created.
            BindingContext = vm = new CustomersFilterPopupViewModel(viewModel);
            
            InitializeComponent();
        }

        public CustomersFilterPopup(CustomerViewModel viewModel, Models.Chains selectedChain)
        {
            this.viewModel = viewModel;
            BindingContext = vm = new CustomersFilterPopupViewModel(viewModel);
            // Preselects the caller's current chain, so the popup opens showing that selection.
            vm.SelectedChain = selectedChain;
            InitializeComponent();
        }

        private async void Wait()
        {
            await System.Threading.Tasks.Task.Delay(400);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Both branches copy the popup's chain across, so clearing it in the popup also clears
            // the caller's selection.
            if (vm.SelectedChain != null)
                viewModel.SelectedChain = vm.SelectedChain;
            else
                viewModel.SelectedChain = null;
        }
    }
}
