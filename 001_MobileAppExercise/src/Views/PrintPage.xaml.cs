/*
 * Lists the Bluetooth printers found near the device and pairs the one the user taps. Each time
 * the page appears, and on each pull-to-refresh, the shared SettingsViewModel state is reset and a
 * new search starts. Its callbacks reach FoundPrinter and DiscoveryEnded through the nested
 * PrinterDiscoveryHandler, and both post their updates to the main thread. A tap stores the
 * printer's address in the repository and in the app properties, then returns to the previous
 * page.
 */
using System;
using MobileAppExercise.ViewModels;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zebra.Sdk.Printer.Discovery;

namespace MobileAppExercise.Views
{
    /// <summary>
    /// Connect Printer: lists the Bluetooth printers the device finds and stores the one tapped as
    /// the printer every print job goes to (Control.MacAddress).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrintPage : ContentPage
    {
        SettingsViewModel viewModel;

        public PrintPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new SettingsViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.Init();
            StartPrinterDiscovery();
        }

        void PrinterList_Refreshing(object sender, EventArgs e)
        {
            StartPrinterDiscovery();
        }

        void StartPrinterDiscovery()
        {
            // Cleared first so a rescan never shows results or a highlight left from the last one.
            viewModel.DiscoveredPrinterList.Clear();
            viewModel.HighlightedPrinter = null;
            viewModel.IsPrinterListRefreshing = true;
            lblEmpty.IsVisible = false;
            BluetoothDiscoverer.FindPrinters(new PrinterDiscoveryHandler(this));
        }

        void FoundPrinter(DiscoveredPrinter printer)
        {
            // The list is bound to the UI, so the duplicate check by Address and the add both run
            // on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (DiscoveredPrinter p in viewModel.DiscoveredPrinterList)
                {
                    if (p.Address == printer.Address)
                    {
                        return;
                    }
                }
                viewModel.DiscoveredPrinterList.Add(printer);
            });
        }

        void DiscoveryEnded(string error)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.IsPrinterListRefreshing = false;
                lblEmpty.IsVisible = viewModel.DiscoveredPrinterList.Count == 0;
                // A null error means the search finished normally. After either outcome, the empty
                // label shows if no printer was found.
                if (error != null)
                {
                    Log.Error("Printer discovery failed: {Error}", error);
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error searching for printers.\n\n" + error, ErrorOptions.TEXT);
                }
            });
        }

        async void PrinterList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            DiscoveredPrinter printer = e.Item as DiscoveredPrinter;
            // Taps are ignored while an earlier selection is still waiting for its save and alert.
            if (printer == null || viewModel.IsSelectingPrinter)
            {
                return;
            }

            viewModel.HighlightedPrinter = printer;
            viewModel.IsSelectingPrinter = true;

            // Only a positive result from SetMacAddress counts as stored. Otherwise nothing is
            // saved and the user is told to set the Truck Code.
            if (App.ItemRepo.SetMacAddress(printer.Address) > 0)
            {
                // SavePropertiesAsync writes "macAddress" to storage so the pairing survives a
                // restart.
                Application.Current.Properties["macAddress"] = printer.Address;
                await Application.Current.SavePropertiesAsync();
                viewModel.PrinterButtonText = "Paired to printer:\r\n" + printer.Address;
                Log.Information("Printer {Printer} selected", printer.Address);
                // The flag is reset on both branches before the alert, so the next tap is
                // accepted.
                viewModel.IsSelectingPrinter = false;
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Paired to printer:\n\n" + printer.Address, ErrorOptions.TEXT);

                // Pops back only when another page lies beneath, such as SettingsView after
                // Printer_Clicked.
                if (Navigation.NavigationStack.Count > 1)
                {
                    await Navigation.PopAsync();
                }
            }
            else
            {
                viewModel.IsSelectingPrinter = false;
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "Please set your Truck Code in Settings before connecting a printer.", ErrorOptions.TEXT);
            }
        }

        class PrinterDiscoveryHandler : DiscoveryHandler
        {
            readonly PrintPage page;

            public PrinterDiscoveryHandler(PrintPage page)
            {
                this.page = page;
            }

            public void FoundPrinter(DiscoveredPrinter printer)
            {
                page.FoundPrinter(printer);
            }

            public void DiscoveryFinished()
            {
                page.DiscoveryEnded(null);
            }

            public void DiscoveryError(string message)
            {
                page.DiscoveryEnded(message);
            }
        }
    }
}
