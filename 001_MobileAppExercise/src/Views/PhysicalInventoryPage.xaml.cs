/*
 * Runs a physical inventory screen that passes hardware barcode scans to its view model and
 * filters an item list as the user types. The page builds its view model with a reference to
 * itself. On appearing, it resolves the scanner from the FreshIOC container, enables it,
 * subscribes the handlers and applies a config with UPC-E0 and UPC-E1 turned off. On disappearing,
 * it disables the scanner and unsubscribes. Text changes switch the list source between all items
 * and a case-insensitive item-code match.
 */
using MobileAppExercise.ViewModels;
using FreshMvvm;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhysicalInventoryPage : ContentPage
    {
        PhysicalInventoryViewModel viewModel;

        IScanner scanner;

        public PhysicalInventoryPage()
        {
            InitializeComponent();
            
            // The view model receives this page as a constructor argument and also serves as the
            // XAML binding source.
            BindingContext = viewModel = new PhysicalInventoryViewModel(this);
        }

        private void ScannedDataCollected(object sender, StatusEventArgs a_status)
        {
            // The data from each scan goes straight to the view model.
            viewModel.ScanBarcode(a_status.Data);
        }

        private void ScannedStatusChanged(object sender, string a_message)
        {
            
        }

        protected override void OnAppearing()
        {
            scanner = FreshIOC.Container.Resolve<IScanner>();
            scanner.Enable();
            // These subscriptions are removed in OnDisappearing, so the two methods must stay
            // paired.
            scanner.OnScanDataCollected += ScannedDataCollected;
            scanner.OnStatusChanged += ScannedStatusChanged;

            ZebraScannerConfig config = new ZebraScannerConfig();
            config.IsUPCE0 = false;
            config.IsUPCE1 = false;
            scanner.SetConfig(config);
        }

        protected override void OnDisappearing()
        {
            // This re-resolves the scanner from the container instead of reusing the stored field.
            scanner = FreshIOC.Container.Resolve<IScanner>();

            if (scanner != null)
            {
                scanner.Disable();
                scanner.OnScanDataCollected -= ScannedDataCollected;
                scanner.OnStatusChanged -= ScannedStatusChanged;
            }

            base.OnDisappearing();
        }

        public void SearchFocus()
        {
            entryItem.Focus();
        }

        private void entry_Focused(object sender, FocusEventArgs e)
        {
            // The selection is posted to the main thread, so the existing text ends up fully
            // selected and typing replaces it; null Text is left untouched.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                Entry entry = sender as Entry;
                if (entry.Text != null)
                {
                    entry.CursorPosition = 0;
                    entry.SelectionLength = entry.Text.Length;
                }
            });
        }

        private void entryItem_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!String.IsNullOrEmpty((sender as Entry).Text))
            {
                viewModel.SearchItemsVisible = true;
                // Both sides are lowercased, so typing "ab" matches item codes containing "AB" or
                // "aB".
                lvItems.ItemsSource = viewModel.Items.Where(x => x.ItemCode.ToString().ToLower().Contains(e.NewTextValue.ToLower()));
            }
            else
            {
                viewModel.SearchItemsVisible = false;
                // Empty text clears the search flag and restores the full item list.
                lvItems.ItemsSource = viewModel.Items;
            }
        }

        private async void entryItem_Completed(object sender, EventArgs e)
        {
        }
    }
}
