/*
 * Shows and edits the payments recorded for one sales header ID. The constructor builds a
 * PaymentViewModel and passes this page into it, and the page also passes itself to the payment
 * type popup. Selecting a grid row loads that payment into the edit fields. Swiping a row asks for
 * confirmation, deletes the payment, adds its amount back to the customer balance, refreshes the
 * transaction balance and reloads the list. Both the hardware back button and the back button on
 * the page ask for confirmation, then open NewTransactionPage for the same header.
 */
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Services;
using Serilog;
using Syncfusion.SfDataGrid.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : ContentPage
    {
        readonly int slshdrId = 0;
        public PaymentViewModel viewModel;
        public PaymentPage(int slshdrId)
        {
            this.slshdrId = slshdrId;
            // The view model becomes the BindingContext before InitializeComponent, so XAML
            // bindings find it when the controls are created.
            BindingContext = viewModel = new PaymentViewModel(slshdrId, this);
            InitializeComponent();
        }
        /// <summary>
        /// Focuses the check number entry when it is enabled, otherwise the document number entry.
        /// </summary>
        public void SetFocus()
        {
            if (viewModel.CheckNumEnabled)
            {
                checkNum.Focus();

            }
            else
            {
                docNo.Focus();
            }
        }


        void entry_Focused(object sender, FocusEventArgs e)
        {
            // Selecting the text is queued on the main thread, so it runs after the focus handler
            // has returned. Null text sets the cursor but selects nothing.
            Dispatcher.BeginInvokeOnMainThread(() => {
                if (sender == payAmount)
                {
                    payAmount.CursorPosition = 0;
                    if (payAmount.Text != null)
                    {
                        payAmount.SelectionLength = payAmount.Text.Length;
                    }
                }

                if (sender == checkNum)
                {
                    checkNum.CursorPosition = 0;
                    if (checkNum.Text != null)
                    {
                        checkNum.SelectionLength = checkNum.Text.Length;
                    }
                }

                if (sender == docNo)
                {
                    docNo.CursorPosition = 0;
                    if (docNo.Text != null)
                    {
                        docNo.SelectionLength = docNo.Text.Length;
                    }
                }
            });

        }

        /// <summary>
        /// Opens the payment type popup on top of this page, sharing this page's view model.
        /// </summary>
        private async void PaymentType_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync
                (new PaymentTypePopupView(viewModel, this));
        }

        /// <summary>
        /// The confirmation dialog decides everything; if the user declines, nothing is deleted.
        /// </summary>
        private async void slsPayGrid_SwipeEnded(object sender, Syncfusion.SfDataGrid.XForms.SwipeEndedEventArgs e)
        {
            bool response = await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile
                ("GaltaroError.wav", "Confirmation",
                "Are you sure you want to delete payment?", 2);

            if (response)
            {
                SlsPay selectedItem = e.RowData as SlsPay;

                // A zero count means no row was deleted, so balances are left alone and the error
                // branch runs.
                int deletedCount = await App.ItemRepo.DeleteSlsPayAsync(selectedItem.SlsPayId);

                if (deletedCount > 0)
                {
                    //Delete logging
                    Log.Information("Payment deleted {@SlsPay}", selectedItem);
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile
                    ("GaltaroSuccess.wav", "Success", "Payment deleted.", ErrorOptions.TEXT);

                    //Update the returned customer balance
                    await App.ItemRepo.UpdateCustomerBalance(selectedItem.PayAmt, viewModel.Customer[0].CustomerId, "P", true);
                    // The customer is read again after the balance update, so the view model shows
                    // the stored balance and not a locally computed one.
                    viewModel.Customer = await App.ItemRepo.GetItemCustomerByIdAsync(viewModel.Customer[0].CustomerId);

                    viewModel.CustomerBalance = viewModel.Customer[0].Balance;

                    await viewModel.UpdateTrxBalance();

                    viewModel.LoadSlsPay();


                }
                else
                {
                    Log.Error("Failed to delete payment {@SlsPay}", selectedItem);

                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile
                    ("GaltaroError.wav", "Success", "There was an issue processing your request.", ErrorOptions.TEXT);

                }
            }

            // Runs whether or not the user confirmed, so the grid is rebuilt after every swipe.
            viewModel.LoadSlsPay();
        }

        private void slsPayGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // Loads the first newly selected payment into the edit fields.
            SlsPay currentItem = e.AddedItems[0] as SlsPay;
            viewModel.SetFields(currentItem);
        }

        /// <summary>
        /// Closes the top popup and waits for its animation, then goes to the absolute
        /// TransactionsPage route.
        /// </summary>
        public async void Close()
        {
            // close it - 'await' so that any animation can finish
            await PopupNavigation.Instance.PopAsync(true);
            await Shell.Current.GoToAsync("//TransactionsPage");
        }

        public async void MoveBack()
        {
            bool response = await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile
            ("GaltaroError.wav", "Attention", "Are you sure you want to go back?", 2);

            if (response)
            {
                //Move into the sales transaction page
                await Navigation.PushAsync(new NewTransactionPage(slshdrId), false);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            MoveBack();
            // Returning true marks the back press as handled. MoveBack is async void, so this
            // returns before the user answers, and navigation happens only if they confirm.
            return true;
        }

        private void BackButton_Tapped(object sender, EventArgs e)
        {
            MoveBack();
        }

        private void payAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;

            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                return;
            }

            // Only text with more than two digits after the point is cut. For example, "12.345"
            // has its point at index 2, and 6-1-2=3 digits follow it, so the text becomes "12.34".
            // Setting Text fires this handler again, where 5-1-2=2 ends the check.
            bool isDoubleDecimalNumber = e.NewTextValue.Contains(".") && (e.NewTextValue.Length - 1 - e.NewTextValue.IndexOf(".")) > 2;

            if (isDoubleDecimalNumber)
            {
                int numAfterDecimal = 2;
                var newStr = e.NewTextValue.Substring(0, e.NewTextValue.IndexOf(".") + numAfterDecimal + 1);
                entry.Text = newStr;
                entry.SelectionLength = newStr.Length;
                return;
            }
        }
    }
}
