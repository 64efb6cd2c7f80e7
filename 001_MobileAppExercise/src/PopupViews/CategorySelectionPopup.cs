/*
 * Lets the user pick an item category in a popup: a selection hands its ItemCatId to the shared
 * line-item view model and then closes the popup, while cancel just closes it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategorySelectionPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        LineItemViewModel viewModel;
        public CategorySelectionPopup(LineItemViewModel viewModel)
        {
            InitializeComponent();
            // One view model serves both the XAML bindings and the selection handler.
            BindingContext = this.viewModel = viewModel;

        }
        async void ItemCategory_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var category = e.SelectedItem as ItemCategories;
            await viewModel.ItemCategoryChanged(category.ItemCatId);
            // Runs after the awaited update, so the popup closes only once the category is
            // applied.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
    }
}
