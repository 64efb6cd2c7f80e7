/*
 * Shows the actions available for one payment transaction (edit, print, void, cancel) as a popup
 * over the transactions page. The constructor stores the transaction header, its lines, the owning
 * page and its view model so each button handler can use them. Edit and void hand the transaction
 * to the page and then close the popup. Print closes the popup, then either sends an unsigned,
 * unprinted transaction to signature capture or asks for confirmation and prints, with or without
 * the stored signature image. Every close triggers a reload of the transaction list through
 * OnDisappearing.
 */
using MobileAppExercise.Models;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentOptionsPopupView : Rg.Plugins.Popup.Pages.PopupPage
    {

        SlsHdrDisplay transaction;
        List<SlsLin> slslin;       
        TransactionsPage page;       
        ViewModels.TransactionsViewModel transactionsViewModel;
        public PaymentOptionsPopupView(SlsHdrDisplay transaction, List<SlsLin> slslin, TransactionsPage page,
            ViewModels.TransactionsViewModel transactionsViewModel)
        {
            InitializeComponent();
            this.page = page;
            this.transaction = transaction;
            this.slslin = slslin;
            this.transactionsViewModel = transactionsViewModel;
           
            lblTitle.Text = "Payment #" + transaction.RefNo;
        }


        async void Edit_Clicked(System.Object sender, System.EventArgs e)
        {
            page.EditPayment(transaction.SlsHdrId);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

        string LocalApplicationDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        async void Print_Clicked(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            List<Control> control = await App.ItemRepo.GetControlData();
            // Only the first control row is read, so at least one must exist. A transaction whose
            // PrtFlag is not "Y" must be signed first when signatures are required.
            if (control[0].SignatureRequired == true && transaction.PrtFlag != "Y")
            {
                await PopupNavigation.Instance.PushAsync(new SignaturePopup(transaction.SlsHdrId, transaction.Type, page, true));
            }
            else if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeSuccess.wav", "Attention", "Would you like to print transaction?", 2))
            {               
                // The page stays disabled while printing. It is re-enabled after the if/else, so
                // this also runs after a declined prompt or the signature branch.
                page.IsEnabled = false;
                transactionsViewModel.Processing(true);
                List<SlsHdr> sh = await App.ItemRepo.GetSlsHdrById(transaction.SlsHdrId);
                if (control[0].SignatureRequired == true)
                {
                    // The stored signature bytes go to a fixed file because the Zebra image
                    // factory loads from a path. Any earlier file is deleted first.
                    string signaturepath = System.IO.Path.Combine(LocalApplicationDataFolderPath, "signature.jpeg");
                    if (System.IO.File.Exists(signaturepath))
                    {
                        System.IO.File.Delete(signaturepath);
                    }
                    System.IO.File.WriteAllBytes(signaturepath, sh[0].Signature);
                    Zebra.Sdk.Graphics.ZebraImageI zebraImage = Zebra.Sdk.Graphics.Shared.ZebraImageFactory.Current.GetImage(signaturepath);

                    await Print.PrintPayment(transaction.SlsHdrId, zebraImage, page, true);
                }
                else
                {
                    await Print.PrintPayment(transaction.SlsHdrId, page, true);
                }                       
            }
            transactionsViewModel.LoadTransaction();
            page.IsEnabled = true;
            transactionsViewModel.Processing(false);         
        }

        async void Void_Clicked(System.Object sender, System.EventArgs e)
        {
            page.VoidTransaction(transaction);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }
        async void Cancel_Clicked(System.Object sender, System.EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

        void PopupPage_SizeChanged(System.Object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// This reload runs whenever the popup closes, including after edit, void and cancel.
        /// </summary>
        protected override void OnDisappearing()
        {
            transactionsViewModel.LoadTransaction();
        }
    }
}
