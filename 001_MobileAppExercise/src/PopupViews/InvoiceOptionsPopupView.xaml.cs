/*
 * Shows a popup of actions for one sales transaction, opened from the transactions page. The
 * constructor stores the transaction, its lines, the owning page and its view model, then sets the
 * title from the transaction type. Init decides which action buttons appear, based on network
 * access and whether the transaction has been printed. Each click handler closes the popup and
 * hands the work to the page, the repository or Print. Closing the popup reloads the transaction
 * list through the view model.
 */
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvoiceOptionsPopupView : PopupPage
    {
        private SlsHdrDisplay transaction;
        private List<SlsLin> slslin;
        private TransactionsPage page;
        private TransactionsViewModel transactionsViewModel;
        /// <summary>
        /// Folder where the stored signature is written as a JPEG just before a signed print.
        /// </summary>
        private string LocalApplicationDataFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

        public InvoiceOptionsPopupView(SlsHdrDisplay transaction, List<SlsLin> slslin, TransactionsPage page, TransactionsViewModel transactionsViewModel)
        {
            InitializeComponent();

            this.page = page;
            this.transaction = transaction;
            this.slslin = slslin;
            this.transactionsViewModel = transactionsViewModel;

            // Only type "I" gets the invoice title; every other type, "R" included, is titled as a
            // return.
            if (transaction.Type == "I")
            {
                lblTitle.Text = "Invoice #" + transaction.RefNo;
            }
            else
            {
                lblTitle.Text = "Return #" + transaction.RefNo;
            }

            Init();
        }

        private void Init()
        {
            // Checked once, when the popup is built, so the email button does not appear or
            // disappear if connectivity changes while the popup is open.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                this.email.IsVisible = true;
            }
            else
            {
                this.email.IsVisible = false;
            }

            // A "Y" print flag shows view, void and edit. Any other flag shows only edit. Pick and
            // its image and label are hidden in both branches.
            if (transaction.PrtFlag == "Y")
            {
                this.view.IsVisible = true;
                this.voidTrx.IsVisible = true;
                this.edit.IsVisible = true;
                this.pick.IsVisible = false;

                this.imgView.IsVisible = true;
                this.lblView.IsVisible = true;

                this.imgVoid.IsVisible = true;
                this.lblVoid.IsVisible = true;

                this.imgEdit.IsVisible = true;
                this.lblEdit.IsVisible = true;

                this.imgPick.IsVisible = false;
                this.lblPick.IsVisible = false;
            }
            else
            {
                this.view.IsVisible = false;
                this.voidTrx.IsVisible = false;
                this.pick.IsVisible = false;
                this.edit.IsVisible = true;

                this.imgView.IsVisible = false;
                this.lblView.IsVisible = false;

                this.imgVoid.IsVisible = false;
                this.lblVoid.IsVisible = false;

                this.imgEdit.IsVisible = true;
                this.lblEdit.IsVisible = true;

                this.imgPick.IsVisible = false;
                this.lblPick.IsVisible = false;
            }
        }

        private async void View_Clicked(object sender, System.EventArgs e)
        {
            this.page.View(this.transaction, slslin);
            await PopupNavigation.Instance.PopAsync();
        }

        private async void Void_Clicked(object sender, System.EventArgs e)
        {
            this.page.VoidTransaction(this.transaction);
            await PopupNavigation.Instance.PopAsync();
        }

        private async void Edit_Clicked(object sender, System.EventArgs e)
        {
            // Only invoices and returns are marked as being edited in the repository; any other
            // type goes straight to the page's edit.
            if (transaction.Type == "I" || transaction.Type == "R")
            {
                await App.ItemRepo.EditingTransaction(transaction.SlsHdrId);
            }

            this.page.Edit(transaction.SlsHdrId);
            await PopupNavigation.Instance.PopAsync();
        }

        private async void Pick_Clicked(object sender, System.EventArgs e)
        {
            this.page.PickInvoice(this.transaction.SlsHdrId);
            await PopupNavigation.Instance.PopAsync();
        }

        private async void Print_Clicked(object sender, System.EventArgs e)
        {
            // The popup is closed before anything else runs, so a signature popup pushed below
            // opens on its own rather than on top of this one.
            await PopupNavigation.Instance.PopAsync();
            List<Control> control = await App.ItemRepo.GetControlData();

            // Only the first control row is read. If a signature is required and the transaction
            // has not been printed yet, the signature popup is shown and no print happens here.
            if (control[0].SignatureRequired && transaction.PrtFlag != "Y")
            {
                await PopupNavigation.Instance.PushAsync(new SignaturePopup(this.transaction.SlsHdrId, this.transaction.Type, this.page, true));
            }
            else if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeSuccess.wav", "Attention", "Would you like to print transaction?", 2))
            {
                // The page stays disabled and the processing indicator stays on until the steps
                // after the if/else.
                page.IsEnabled = false;
                transactionsViewModel.Processing(true);

                List<SlsHdr> slshdr = await App.ItemRepo.GetSlsHdrById(this.transaction.SlsHdrId);

                // When a signature is required, the signature saved on the header is written to a
                // fixed file and that file's path is passed to the signed print.
                if (control[0].SignatureRequired)
                {
                    string bitmapPath = Path.Combine(LocalApplicationDataFolderPath, "signature.jpeg");

                    // The file is deleted before it is written, so every signed print starts from
                    // a fresh file with the current header's signature bytes.
                    if (File.Exists(bitmapPath))
                    {
                        File.Delete(bitmapPath);
                    }

                    File.WriteAllBytes(bitmapPath, slshdr[0].Signature);

                    await Print.PrintTransactionWithSignature(page, this.transaction.SlsHdrId, this.transaction.Type, bitmapPath);
                }
                else
                {
                    await Print.PrintTransaction(page, this.transaction.SlsHdrId, this.transaction.Type);
                }

                // Resets Print's shared static state after a print, ready for the next one.
                Print.printCopy = true;
                Print.msgCount = 0;
            }

            // Runs on every path: after the signature popup is shown, after a declined
            // confirmation and after a print. This also re-enables the page.
            transactionsViewModel.LoadTransaction();
            page.IsEnabled = true;
            transactionsViewModel.Processing(false);
        }

        private async void Email_Clicked(object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            // The popup is closed first, then the page builds the PDF for this transaction.
            await page.CreateInvoicePdf(this.transaction.SlsHdrId);
        }

        private async void Cancel_Clicked(object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        protected override void OnDisappearing()
        {
            // Reloads the list whenever the popup closes, cancel included, so the page shows
            // changes made through any action.
            transactionsViewModel.LoadTransaction();
        }
    }
}
