/*
 * Shows a popup for picking an item category filter. A separate popup view model, built from the
 * list's view model, holds the choice while the popup is open. The choice is copied back to the
 * list's view model when the popup disappears.
 */
using System;
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsFilterPopup : PopupPage
    {
        BHItemsViewModel viewModel;
        ItemsFilterPopupViewModel vm;

        public ItemsFilterPopup()
        {
            InitializeComponent();
        }

        public ItemsFilterPopup(BHItemsViewModel viewModel)
        {
            this.viewModel = viewModel;
            BindingContext = vm = new ItemsFilterPopupViewModel(viewModel);
            InitializeComponent();
        }

        public ItemsFilterPopup(BHItemsViewModel viewModel, ItemCategories selectedItemCategory)
        {
            this.viewModel = viewModel;
            BindingContext = vm = new ItemsFilterPopupViewModel(viewModel);

            // The preset category is set before InitializeComponent, so it is already in place
            // when the XAML bindings are built.
            vm.SelectedItemCategory = selectedItemCategory;
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Both branches assign the popup's selection, so a null selection clears the list's
            // filter instead of keeping the old one.
            if(vm.SelectedItemCategory != null)
            {
                viewModel.SelectedItemCategory = vm.SelectedItemCategory;
            }
            else
            {
                viewModel.SelectedItemCategory = null;
            }
        }

        async void Cancel_Clicked(System.Object sender, System.EventArgs e)
        {
            // Closing the popup here still runs OnDisappearing, so the current selection is copied
            // back even on cancel.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
