/*
 * Shows a popup of pick, edit, print and cancel actions for one sales transaction listed on a
 * transactions page. The constructor stores the transaction, the owning page and its view model,
 * and titles the popup with the transaction's reference number. Pick clears the balance before
 * handing the id to the page. Edit hands the id over directly. Print closes the popup first, then
 * asks for confirmation and disables the page while it prints.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;

namespace MobileAppExercise.PopupViews
{
    /// <summary>
    /// Initializes OrderOptions Popup Form.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderOptionsPopupView : PopupPage
    {
        SlsHdrDisplay transaction;

        List<SlsLin> slslin;

        TransactionsPage page;

        TransactionsViewModel transactionsViewModel;

        /// <summary>
        /// Initializes OrderOptionsPopupView.
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="slslin"></param>
        /// <param name="page"></param>
        /// <param name="transactionsViewModel"></param>
        public OrderOptionsPopupView(SlsHdrDisplay transaction, List<SlsLin> slslin, TransactionsPage page, TransactionsViewModel transactionsViewModel)
        {
            InitializeComponent();
            //add transaction to pop up when opened
            this.page = page;
            this.transaction = transaction;
            this.slslin = slslin;
            this.transactionsViewModel = transactionsViewModel;
            lblTitle.Text = "Order #" + transaction.RefNo;
        }

        private async void Pick_Clicked(object sender, EventArgs e)
        {
            // The zeroed balance is awaited before the page's Pick runs, so Pick starts only after
            // the update completes.
            await App.ItemRepo.UpdateTrxBalance(transaction.SlsHdrId, 0);
            page.Pick(transaction.SlsHdrId);
            await PopupNavigation.Instance.PopAsync();
        }

        private async void Edit_Clicked(object sender, EventArgs e)
        {
            page.Edit(transaction.SlsHdrId);
            await PopupNavigation.Instance.PopAsync();
        }

        private async void Print_Clicked(object sender, EventArgs e)
        {
            // The popup closes before the confirmation alert, so printing runs on the page alone.
            await PopupNavigation.Instance.PopAsync();
            await App.ItemRepo.GetControlData();
            var choice = await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Attention", "Would you like to print transaction?", 2);
            // Only a true answer prints; either way the code below reloads the list, re-enables
            // the page and clears the processing state.
            if (choice)
            {
                page.Content.IsEnabled = false;
                transactionsViewModel.Processing(true);
                await Print.PrintTransaction(page, transaction.SlsHdrId, transaction.Type);
                // These static Print fields are set after every completed print, so the next print
                // starts from these values.
                Print.printCopy = true;
                Print.msgCount = 0;
            }
            transactionsViewModel.LoadTransaction();
            page.Content.IsEnabled = true;
            transactionsViewModel.Processing(false);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        protected override void OnDisappearing()
        {
            // Every close of the popup, whichever button caused it, reloads the view model's
            // transactions.
            transactionsViewModel.LoadTransaction();
        }
    }
}
