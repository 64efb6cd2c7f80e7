/*
 * Shows a popup that captures a signature on a Syncfusion signature pad and then prints, working
 * for one of three calling pages: a transactions page, a line item page or a payment page. Each
 * constructor stores its caller and builds a SignatureViewModel. For types other than "P",
 * OnAppearing first offers to print a draft and hides the signature frame until that finishes.
 * Save_Clicked writes the signature to a JPEG, stores its bytes through App.ItemRepo and prints
 * through Print, then closes the caller or the popup. Landscape is locked while the popup is in
 * use, and OnDisappearing restores portrait.
 */
using System;
using System.IO;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using MobileAppExercise.Views;
using MobileAppExercise.Services;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Graphics.Shared;
using Serilog;
using Syncfusion.XForms.SignaturePad;


namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignaturePopup : PopupPage
    {
        /// <summary>
        /// Header id used to look up the record, store the signature and print; it is also handed
        /// to the view model.
        /// </summary>
        private int slshdrId;
        private string transactionType;
        /// <summary>
        /// Only passed on to Print.PrintPayment, and carried into the new popup that Clear_Clicked
        /// creates.
        /// </summary>
        bool dup = false;
        /// <summary>
        /// Whichever caller the constructor received, as a ContentPage; the Print calls take this.
        /// </summary>
        private ContentPage page;
        /// <summary>
        /// Each constructor sets only one of these three fields and leaves the others null, so the
        /// null checks later decide which caller's view model and close path are used.
        /// </summary>
        TransactionsPage transactionsPage = null;
        LineItemPage lineItemPage = null;
        PaymentPage paymentPage = null;
        /// <summary>
        /// Folder where Save_Clicked writes signature.jpeg.
        /// </summary>
        string LocalApplicationDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);


        public SignaturePopup(int slshdrId, string transactionType, LineItemPage lineItemPage, bool dup)
        {
            InitializeComponent();

            this.slshdrId = slshdrId;
            this.transactionType = transactionType;
            this.lineItemPage = lineItemPage;
            this.dup = dup;
            page = lineItemPage;
            BindingContext = new SignatureViewModel(signature, transactionType, slshdrId, this);
        }

        public SignaturePopup(int slshdrId, string transactionType, PaymentPage paymentPage, bool dup)
        {
            InitializeComponent();

            this.slshdrId = slshdrId;
            this.transactionType = transactionType;
            this.paymentPage = paymentPage;
            this.dup = dup;
            page = paymentPage;
            BindingContext = new SignatureViewModel(signature, transactionType, slshdrId, this);
            // The payment constructor always locks landscape. The transactions constructor does so
            // only for "P". The line item constructor leaves it to OnAppearing, which locks it
            // after a draft print.
            DependencyService.Get<INativePages>().LockLandscape();
        }

        public SignaturePopup(int slshdrId, string transactionType, TransactionsPage transactionsPage, bool dup)
        {
            InitializeComponent();

            this.slshdrId = slshdrId;
            this.transactionType = transactionType;
            this.transactionsPage = transactionsPage;
            this.dup = dup;
            page = transactionsPage;
            BindingContext = new SignatureViewModel(signature, transactionType, slshdrId, this);
            if (transactionType == "P")
            {
                DependencyService.Get<INativePages>().LockLandscape();
            }
        }

        protected override async void OnAppearing()
        {
            // Nothing happens here for "P"; for other types the signature frame stays hidden until
            // the print prompt is answered.
            if (transactionType != "P")
            {
                sigFrame.IsVisible = false;
                if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Attention", "Would you like to print transaction?", 2))
                {
                    // Controls are disabled and the pad is dimmed so no input is taken while the
                    // draft prints; the steps below undo this.
                    btnClose.IsEnabled = false;
                    btnClear.IsEnabled = false;
                    btnSave.IsEnabled = false;
                    sigPad.IsEnabled = false;
                    sigPad.Opacity = .2;
                    // Processing(true) on the caller's view model is paired with Processing(false)
                    // after the draft print, using the same null-check order.
                    if (transactionsPage != null)
                    {
                        transactionsPage.viewModel.Processing(true);
                    }
                    else if (lineItemPage != null)
                    {
                        lineItemPage.viewModel.Processing(true);
                    }
                    else if (paymentPage != null)
                    {
                        paymentPage.viewModel.Processing(true);
                    }

                    // Reads the first row returned for the header, so the query must return at
                    // least one row. The draft prints only when PrtFlag is not "Y".
                    if((await App.ItemRepo.GetSlsHdrById(slshdrId))[0].PrtFlag != "Y")
                    {
                        await Print.PrintDraft(this, slshdrId, transactionType);
                    }

                    if (transactionsPage != null)
                    {
                        transactionsPage.viewModel.Processing(false);
                    }
                    else if (lineItemPage != null)
                    {
                        lineItemPage.viewModel.Processing(false);

                    }
                    else if (paymentPage != null)
                    {
                        paymentPage.viewModel.Processing(false);
                    }

                    DependencyService.Get<INativePages>().LockLandscape();
                    sigFrame.IsVisible = true;
                    btnClose.IsEnabled = true;
                    btnClear.IsEnabled = true;
                    btnSave.IsEnabled = true;
                    sigPad.IsEnabled = true;
                    sigPad.Opacity = 1;

                }
                else
                {
                    // Declining the draft print closes the popup without ever showing the
                    // signature pad.
                    await PopupNavigation.Instance.PopAsync(true);
                }
            }
        }

        protected override void OnDisappearing()
        {
            // Runs whenever the popup leaves, undoing any landscape lock set by a constructor or
            // by OnAppearing.
            DependencyService.Get<INativePages>().LockPortrait();
        }

        private async void Clear_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Instead of clearing the pad, this pops the popup and pushes a fresh one with the
                // same arguments. Because the new instance runs OnAppearing again, a type other
                // than "P" shows the print prompt again. Any exception is swallowed.
                await PopupNavigation.Instance.PopAsync(true);

                // Chooses the constructor by caller: payment first, then transactions, otherwise
                // line item.
                var popup = paymentPage != null ? new SignaturePopup(slshdrId, transactionType, paymentPage, dup)
                    : transactionsPage != null ? new SignaturePopup(slshdrId, transactionType, transactionsPage, dup)
                    : new SignaturePopup(slshdrId, transactionType, lineItemPage, dup);
                // With animation turned off, the swap looks like the same popup being reset.
                popup.IsAnimationEnabled = false;

                await PopupNavigation.Instance.PushAsync(popup, true);
            }
            catch (Exception)
            {

            }
        }

        public async void ClosePopup()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        public void Navigate()
        {
            // Only reached from Save_Clicked when lineItemPage is set.
            lineItemPage.Close();
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Attention", "Would you like to print transaction?", 2))
            {
                var data = await App.ItemRepo.GetControlData();
                // An empty control table gets the truck code message, and the popup stays open.
                if(data.Count > 0)
                {
                    // A null or empty MacAddress counts as no printer: an error is shown and the
                    // popup closes.
                    if (data[0].MacAddress == null || data[0].MacAddress == "")
                    {
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "You are not connected to a printer.\n\nConnect to a printer by navigating to Settings --> Connect to Printer, and try again.", ErrorOptions.TEXT);
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    else
                    {
                        string signaturePath = Path.Combine(LocalApplicationDataFolderPath, "signature.jpeg");
                        // Any earlier file is removed so the new signature fully replaces it.
                        if (File.Exists(signaturePath))
                        {
                            File.Delete(signaturePath);
                        }
                        byte[] imageBytes;
                        using (var imageStream = sigPad.GetImageStream(832))
                        using (var br = new BinaryReader(imageStream))
                        {
                            // The stream is rewound so the whole image, up to its full length, is
                            // read into imageBytes.
                            br.BaseStream.Position = 0;
                            imageBytes = br.ReadBytes((int)imageStream.Length);
                            File.WriteAllBytes(signaturePath, imageBytes);
                        }

                        // The image is loaded back from the saved file. Only the "P" print path
                        // uses it; the other path takes signaturePath.
                        Zebra.Sdk.Graphics.ZebraImageI image =
                            ZebraImageFactory.Current.
                                GetImage(signaturePath);



                        var signResult = await App.ItemRepo.UpdateSignature(slshdrId, imageBytes);
                        // Printing and closing happen only when the update reports more than zero;
                        // otherwise the popup stays open with its buttons re-enabled below.
                        if(signResult > 0)
                        {
                            btnClose.IsEnabled = false;
                            btnClear.IsEnabled = false;
                            btnSave.IsEnabled = false;
                            sigPad.IsEnabled = false;
                            status.IsVisible = true;
                            status.IsRunning = true;
                            this.lblHeader.Text = "Printing...";
                            sigPad.Opacity = .2;
                            // "P" prints a payment with the image and dup. Other types print the
                            // transaction with the signature file and then reset the static
                            // Print.printCopy and Print.msgCount.
                            if (transactionType == "P")
                            {
                                await Print.PrintPayment(slshdrId, image, page, dup);
                                

                            }
                            else
                            {
                                await Print.PrintTransactionWithSignature(page, slshdrId, transactionType, signaturePath);
                                Print.printCopy = true;
                                Print.msgCount = 0;
                            }
                            // After printing, the caller is closed: the line item page through
                            // Navigate, the payment page through its Close, and otherwise only the
                            // popup is popped.
                            if (lineItemPage != null)
                            {
                                Navigate();
                            }
                            else if (paymentPage != null)
                            {
                                paymentPage.Close();
                            }
                            else
                            {
                                await PopupNavigation.Instance.PopAsync(true);
                            }
                        }                        
                    }
                }
                else
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "Please set your Truck Code in Settings before printing.", ErrorOptions.TEXT);

                }
                
                
                // The buttons are re-enabled on every path after the prompt is accepted. The pad
                // keeps its disabled, dimmed state if printing ran.
                btnClose.IsEnabled = true;
                btnClear.IsEnabled = true;
                btnSave.IsEnabled = true;
                
            }
            else
            {
                // Declining here closes the popup without saving the signature.
                await PopupNavigation.Instance.PopAsync(true);
            }
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
