/*
 * Shows a popup that lists reasons and acts on the one picked. Which action runs depends on the
 * constructor used: the first stores slshdrId and fromNewTransactionPage and, on selection, closes
 * the popup and pushes a new LineItemPage for that id and reason. The second stores a
 * LineItemViewModel and writes the chosen reason's description and object into it before closing.
 * Cancel only closes the popup.
 */
using MobileAppExercise.Models;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReasonPopupView
    {
        ViewModels.ReasonPopupViewModel viewModel;
        int slshdrId;
        LineItemPage lineItemPage;
        ViewModels.LineItemViewModel lineItemViewModel;
        /// <summary>
        /// Stays false when the second constructor is used, so selection then always takes the
        /// write-back branch.
        /// </summary>
        bool fromNewTransactionPage;

        public ReasonPopupView(int slshdrId, bool fromNewTransactionPage)
        {
            InitializeComponent();
            this.slshdrId = slshdrId;
            this.fromNewTransactionPage = fromNewTransactionPage;
            BindingContext = viewModel = new ViewModels.ReasonPopupViewModel();
        }

        public ReasonPopupView(ViewModels.LineItemViewModel lineItemViewModel)
        {
            InitializeComponent();
            this.lineItemViewModel = lineItemViewModel;
            BindingContext = viewModel = new ViewModels.ReasonPopupViewModel();
        }

        protected override void OnAppearing()
        {
        }

        async void reasonListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The as-cast gives null when the selected item is not a Reason.
            var reason = e.SelectedItem as Reason;
            if (fromNewTransactionPage)
            {
                // A popup has no navigation stack of its own, so it closes and the main page pushes.
                await PopupNavigation.Instance.PopAsync(true);
                await Application.Current.MainPage.Navigation.PushAsync(new LineItemPage(slshdrId, reason));
            }
            else
            {
                lineItemViewModel.SelectedReasonText = reason.Description;
                lineItemViewModel.SelectedReason = reason;
                await PopupNavigation.Instance.PopAsync(true);
            }
        }

        /// <summary>
        /// Closes the popup without setting any view model property, so no reason is applied.
        /// </summary>
        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
