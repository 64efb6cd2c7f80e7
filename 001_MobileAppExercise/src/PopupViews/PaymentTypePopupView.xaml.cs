/*
 * Shows a popup listing payment types and writes the user's choice back into the payment view
 * model it was given. Choosing cash or check updates that shared model and then closes the popup.
 * Cancelling closes it without changing anything.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfListView.XForms;
using SQLite;
using Serilog;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Enums;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Models;
using MobileAppExercise.Views;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentTypePopupView : PopupPage
    {
        PaymentTypePopupViewModel viewModel;
        /// <summary>
        /// Shared with the payment screen, so changes made here show up there once the popup
        /// closes.
        /// </summary>
        PaymentViewModel paymentViewModel;
        PaymentPage paymentPage;

        public PaymentTypePopupView(PaymentViewModel paymentViewModel, PaymentPage paymentPage)
        {
            this.paymentViewModel = paymentViewModel;
            this.paymentPage = paymentPage;
            // The context is set before InitializeComponent, so the XAML bindings see this model
            // when they are created.
            BindingContext = viewModel = new PaymentTypePopupViewModel();
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            // Runs each time the popup appears, which reloads the list.
            viewModel.PaymentTypeSet();
        }
        private async void paymentTypeListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            PaymentType item = e.SelectedItem as PaymentType;
            if (item.Type == "CASH")
            {
                this.paymentViewModel.PayType = "C";
                this.paymentViewModel.SelectedPaymentType = "CASH";
                // Cash clears any check number already entered, but choosing check keeps the
                // existing one.
                this.paymentViewModel.CheckNum = "";
                this.paymentViewModel.CheckNumEnabled = false;
            }
            else if (item.Type == "CHECK")
            {
                this.paymentViewModel.PayType = "K";
                this.paymentViewModel.SelectedPaymentType = "CHECK";
                this.paymentViewModel.CheckNumEnabled = true;
            }
            // The popup closes after any selection, even a type that matches neither branch, in
            // which case nothing is changed.
            await PopupNavigation.Instance.PopAsync();
        }
        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

    }
}
