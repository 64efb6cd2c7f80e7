/*
 * Collects a start and end date for a report picked by id, and prints it. The caller passes the
 * shared ReportsViewModel and a report id. PrintReport asks for confirmation through the
 * IDisplayAlert dependency service, formats both dates, picks the "Item" or "Customer" variant
 * from the id, and passes the view model to Print.PrintOpenOrderRpt. It then closes the popup by
 * popping it off PopupNavigation. A helper builds a fixed, line-based route text with quoted
 * fields.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileAppExercise.ViewModels;
using Serilog;
using MobileAppExercise.Views;
using Xamarin.Essentials;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RptOptionsPopup : PopupPage
    {
        ReportsViewModel viewModel;
        /// <summary>
        /// Set by the constructor; PrintReport acts only for ids 1, 2 and 5, and only ids 1 and 2
        /// lead to a print call.
        /// </summary>
        public int iReportId = 0;

        int count = 0;
        public RptOptionsPopup(ReportsViewModel rptsViewModel, int ReportId)
        {
            InitializeComponent();
            // The same view model is the binding source and is later handed to the print routine.
            BindingContext = viewModel = rptsViewModel;
            this.iReportId = ReportId;
        }
        public async void GoHome()
        {
            // The leading "//" makes Shell navigate to an absolute route rather than pushing onto
            // the current stack.
            await Shell.Current.GoToAsync("//TransactionsPage");
        }

        public async void ClosePopup()
        {
            // Pops the topmost popup with animation; because this is async void, callers continue
            // before the popup has closed.
            await PopupNavigation.Instance.PopAsync(true);
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            ClosePopup();
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            // Queues the selection on the main thread instead of setting it inside the focus
            // event; an entry with null text is left untouched.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                var entry = sender as Entry;
                if (entry.Text != null)
                {
                    entry.CursorPosition = 0;
                    entry.SelectionLength = entry.Text.Length;
                }
            });
        }

        void StartDate_Changed(object sender, DateChangedEventArgs e)
        {
        }

        void EndDate_Changed(object sender, DateChangedEventArgs e)
        {
        }


         async void PrintReport(object sender, EventArgs e)
        {
            // For any other id the popup stays open and nothing happens.
            if (iReportId == 1 || iReportId == 2 || iReportId == 5 )
            {
                // Returns true when the user confirms; on false no print runs, but the popup still
                // closes below.
                if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeSuccess.wav", "Attention", "Print Report?", 2))
                {
                    if (iReportId == 0)
                    {
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeSuccess.wav", "Attention", "No Report Selected", ErrorOptions.TEXT);
                        ClosePopup();
                        return;
                    }

                    // Only the date part of each picker is sent, with a four-digit year and
                    // zero-padded month and day.
                    var dStartDate = StartDate.Date.ToString("yyyy-MM-dd");
                    var dEndDate = EndDate.Date.ToString("yyyy-MM-dd");

                    if (iReportId == 1)
                    {
                        await Print.PrintOpenOrderRpt(this, viewModel, "Item", dStartDate, dEndDate);
                    }
                    else if (iReportId == 2)
                    {
                        await Print.PrintOpenOrderRpt(this, viewModel, "Customer", dStartDate, dEndDate);
                    }
                }
                // Runs whether or not the user confirmed.
                ClosePopup();
            }
        }

     
        string CreateDexString()
        {
            // Each line holds a tag, a space and a value, ended by CRLF.
            string DEX =
                "ROUTE SAMPLE-1\r\nNAME *Sample Route 1*\r\nDUNS 126302830\r\nLOCATION 001\r\nCOMM_ID 1122334455\r\n" +
                "STOP 1\r\nCUST_NUMBER FO112\r\nCUST_DUNS 038176921\r\nCUST_LOCATION 570\r\nCUST_NAME *Some retailer*\r\nCUST_ADDR *123 Any street*\r\nCUST_CITY Seattle\r\n" +
                "CUST_STATE WA\r\nCUST_ZIP 98020\r\nCUST_PHONE1 555 - 010 - 0100\r\nCUST_PHONE2 555 - 010 - 0199\r\nINVOICE 12 - 34567 - SAMPLE\r\nORDER_TYPE DELIVERY\r\n" +
                "PRODUCT *140*\r\n" +
                "UPC 4242107052\r\n" +
                "DESC *PEPPER HAM*\r\n" +
                "QUANT 18\r\n" +
                "PRICE 11.79\r\n" +
                "ADJUSTMENT A 51 02 123456789 $ 0.7 / 18 / EA\r\n" +
                "PRODUCT *150*\r\n" +
                "UPC 4242107150\r\n" +
                "DESC *MAPLE HONEY HAM*\r\n" +
                "QUANT 30\r\n" +
                "PRICE 11.79\r\n";

            // Fields are written with * in the literal and become double quotes, so *PEPPER HAM*
            // turns into "PEPPER HAM".
            DEX = DEX.Replace('*', '"');

            return DEX;
        }
    }
}
