/*
 * Serves either the inventory entry view model or the landing page view model; each constructor
 * sets one of the two fields, and Print branches on which one is non-null. CategoryChecked and
 * ItemChecked act as a radio pair. Print prints in the chosen order, clears the caller's status,
 * then closes the popup.
 */
using Rg.Plugins.Popup.Services;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// "Transaction Journal": prints the unposted inventory lines in category or item order, then
    /// Print asks whether to post them to the truck's stock.
    /// </summary>
    public class InvPrintSequencePopupViewModel : BaseViewModel
    {
        InventoryViewModel inventoryViewModel;
        InventoryLandingPageViewModel invLandingPageViewModel;
        bool categoryChecked;
        bool itemChecked;
        bool processing;

        public InvPrintSequencePopupViewModel(InventoryViewModel viewModel)
        {
            inventoryViewModel = viewModel;
            Init();
        }

        public InvPrintSequencePopupViewModel(InventoryLandingPageViewModel viewModel)
        {
            invLandingPageViewModel = viewModel;
            Init();
        }

        private void Init()
        {
            // Category is the default print order.
            CategoryChecked = true;

            CancelCommand = new Command(_ =>
            {
                Cancel();
            });

            PrintCommand = new Command(_ =>
            {
                Print();
            });
        }

        public ICommand CancelCommand { get; private set; }
        private async void Cancel()
        {
            await PopupNavigation.Instance.PopAsync();
        }

        public ICommand PrintCommand { get; private set; }
        private async void Print()
        {
            // Processing blocks a second tap while a print is running; it is cleared only after
            // printing completes.
            if (Processing)
                return;
            Processing = true;
            // Only two values are passed: "Category" when that box is checked, otherwise "Item",
            // even if neither box is checked.
            string orderBy = CategoryChecked ? "Category" : "Item";

            if (inventoryViewModel != null)
            {
                inventoryViewModel.Printing = true;
                await MobileAppExercise.Print.PrintInventoryTransaction(inventoryViewModel.page, inventoryViewModel, orderBy);
                inventoryViewModel.Status = "";
                inventoryViewModel.Init();
            }
            else
            {
                // Process(true) shows the landing page's busy overlay and dims its buttons for the
                // length of the print; Process(false) restores them.
                invLandingPageViewModel.Process(true);
                await MobileAppExercise.Print.PrintInventoryTransaction(invLandingPageViewModel.page, invLandingPageViewModel, orderBy);
                invLandingPageViewModel.Process(false);
                invLandingPageViewModel.Status = "";
            }

            Processing = false;
            await PopupNavigation.Instance.PopAsync();
        }

        public bool CategoryChecked
        {
            get
            {
                return categoryChecked;
            }
            set
            {
                categoryChecked = value;
                OnPropertyChanged("CategoryChecked");
                // Checking one box unchecks the other; the value guard stops the setters
                // recursing, since setting a box to false never touches its partner.
                if (value && ItemChecked)
                    ItemChecked = false;
            }
        }

        public bool ItemChecked
        {
            get
            {
                return itemChecked;
            }
            set
            {
                itemChecked = value;
                OnPropertyChanged("ItemChecked");
                if (value && CategoryChecked)
                    CategoryChecked = false;
            }
        }

        public bool Processing
        {
            get
            {
                return processing;
            }
            set
            {
                processing = value;
                OnPropertyChanged("Processing");
            }
        }
    }
}
