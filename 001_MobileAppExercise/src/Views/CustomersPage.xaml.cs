/*
 * Code-behind for a Xamarin.Forms page that creates one CustomerViewModel as its binding context.
 * The filter handler opens a CustomersFilterPopup on that same view model, also passing the
 * selected chain when one is set.
 */
using System;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Services;
using MobileAppExercise.PopupViews;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomersPage : ContentPage
    {
        CustomerViewModel viewModel;

        public CustomersPage()
        {
            InitializeComponent();
            // The view model is kept in the field, so the popup edits the same object the page's
            // bindings read.
            BindingContext = viewModel = new CustomerViewModel();

        }

        async void Filter_Clicked(Object sender, EventArgs e)
        {
            // A null SelectedChain picks the popup constructor that takes only the view model;
            // otherwise the chain is passed as well.
            if (viewModel.SelectedChain == null)
            {
                await PopupNavigation.Instance.PushAsync(new CustomersFilterPopup(viewModel), true);
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new CustomersFilterPopup(viewModel, viewModel.SelectedChain), true);
            }
        }

    }
}
