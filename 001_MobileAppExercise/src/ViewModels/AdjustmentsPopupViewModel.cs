/*
 * Shows, before posting, how each physical count (transaction Type "P") compares with the truck's
 * current quantity, then hands off to the print sequence popup. Both constructors store one parent
 * view model and call Init, which wires the two commands and starts the asynchronous load.
 * LoadAdjustments awaits the repository for each counted item and publishes the finished rows
 * through Adjs. Accept closes this popup and opens InvPrintSequencePopup for whichever parent was
 * given.
 */
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// One row of the adjustments popup: what a physical count will change on the truck.
    /// </summary>
    public class InventoryAdjustment
    {
        public string ItemDesc { get; set; }
        public string AdjustmentMsg { get; set; }
    }

    /// <summary>
    /// Lists, before posting, how each physical count (InvTrx Type "P") will change the truck's
    /// quantity; OK goes on to the print sequence, which prints the journal and posts.
    /// </summary>
    public class AdjustmentsPopupViewModel : BaseViewModel
    {
        /// <summary>
        /// Exactly one of these two parents is set, depending on the constructor used; Accept
        /// checks inventoryViewModel first.
        /// </summary>
        InventoryViewModel inventoryViewModel;
        InventoryLandingPageViewModel invLandingPageViewModel;
        List<InventoryAdjustment> adjs;

        public AdjustmentsPopupViewModel(InventoryViewModel inventoryViewModel)
        {
            this.inventoryViewModel = inventoryViewModel;
            Init();
        }

        public AdjustmentsPopupViewModel(InventoryLandingPageViewModel invLandingPageViewModel)
        {
            this.invLandingPageViewModel = invLandingPageViewModel;
            Init();
        }

        private void Init()
        {
            CancelCommand = new Command(_ =>
            {
                Cancel();
            });

            AcceptCommand = new Command(_ =>
            {
                Accept();
            });

            LoadAdjustments();
        }

        public ICommand CancelCommand { get; private set; }
        private async void Cancel()
        {
            await PopupNavigation.Instance.PopAsync();
        }

        public ICommand AcceptCommand { get; private set; }
        private async void Accept()
        {
            await PopupNavigation.Instance.PopAsync();
            // A null inventoryViewModel means the landing-page constructor was used, so the
            // landing-page parent is passed on instead.
            if (inventoryViewModel != null)
                await PopupNavigation.Instance.PushAsync(new InvPrintSequencePopup(inventoryViewModel), true);
            else
                await PopupNavigation.Instance.PushAsync(new InvPrintSequencePopup(invLandingPageViewModel), true);
        }

        private async void LoadAdjustments()
        {
            List<InventoryAdjustment> list = new List<InventoryAdjustment>();
            List<InvTrxDisplay> inventory = await App.ItemRepo.GetAllInventoryDisplay();
            foreach (InvTrxDisplay invTrx in inventory.FindAll(x => x.Type == "P"))
            {
                List<Items> itemList = await App.ItemRepo.GetItemByItemIdAsync(invTrx.ItemId);
                List<TruckItem> truckItems = await App.ItemRepo.GetTruckItemData(invTrx.ItemId);
                // With no truck row the item counts as zero on the truck.
                int onTruck = truckItems.Count > 0 ? truckItems[0].totQoh : 0;
                // Cases are converted to units and loose units are added. For example, CaseQty 2,
                // CaseCnt 12 and Qty 3 give 27. If the item is not found, cases count as zero.
                int counted = invTrx.CaseQty * (itemList.Count > 0 ? itemList[0].CaseCnt : 0) + invTrx.Qty;
                // The format "+0;-0;0" signs the difference: counted 27 against 30 on the truck
                // shows "-3", and equal counts show "0".
                list.Add(new InventoryAdjustment
                {
                    ItemDesc = invTrx.ItemDisplay,
                    AdjustmentMsg = $"On truck: {onTruck}   Counted: {counted}   Adjustment: {counted - onTruck:+0;-0;0}"
                });
            }
            // The list is assigned only once, after every row is built, so the view gets a single
            // change notification with the full list.
            Adjs = list;
        }

        public List<InventoryAdjustment> Adjs
        {
            get
            {
                return adjs;
            }
            set
            {
                adjs = value;
                OnPropertyChanged("Adjs");
            }
        }
    }
}
