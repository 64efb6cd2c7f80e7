/*
 * Records physical counts of items on a local inventory table. An item is chosen by exact code or
 * description search against a list loaded once in the constructor, or by a barcode lookup in the
 * repository. Choosing an item fills the entry text and hides the search results. Add writes one
 * InvTrx of type "P" for the counted cases, pieces and weight at the item's last cost, then clears
 * the fields for the next item.
 */
using MobileAppExercise.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// Physical count entry: find an item, enter its counted cases, pieces and weight, and store
    /// the count as an InvTrx of Type "P".
    /// </summary>
    public class PhysicalInventoryViewModel : BaseViewModel
    {
        Views.PhysicalInventoryPage page;
        List<Items> items;
        Items selectedItem;
        string entryItem;
        bool searchItemsVisible;
        int csQty;
        int pcQty;
        double weight;

        public PhysicalInventoryViewModel(Views.PhysicalInventoryPage page)
        {
            this.page = page;

            SearchCommand = new Command(_ =>
            {
                Search();
            });

            ClearSearchCommand = new Command(_ =>
            {
                Clear();
                page.SearchFocus();
            });

            // Cases or pieces completed: a catch-weight item still needs its weight.
            AddLineItemS = new Command(_ =>
            {
                // A null selection still calls Add, which shows the select-an-item prompt.
                if (SelectedItem == null || SelectedItem.Catch != "C")
                    Add();
            });

            AddInventoryItem = new Command(_ =>
            {
                Add();
            });

            // The whole item list is loaded synchronously while the view model is built. Search
            // only filters this in-memory copy.
            Items = Task.Run(async () => await App.ItemRepo.GetAllItemsAsync()).Result;
        }

        public ICommand SearchCommand { get; }
        public ICommand ClearSearchCommand { get; }
        public ICommand AddLineItemS { get; }
        public ICommand AddInventoryItem { get; }

        private async void Search()
        {
            if (string.IsNullOrEmpty(EntryItem))
                return;
            // The match is exact but ignores case, on either the code or the description. "abc"
            // matches code "ABC" but not "ABC1".
            List<Items> found = Items.Where(x => x.ItemCode.ToLower() == EntryItem.ToLower() || (x.Description != null && x.Description.ToLower() == EntryItem.ToLower())).ToList();
            if (found.Count == 1)
                SelectedItem = found[0];
            else if (SelectedItem == null || EntryItem != SelectedItem.ItemDisplay)
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "No item found.", ErrorOptions.TEXT);
        }

        private void Clear()
        {
            SelectedItem = null;
            EntryItem = "";
            CsQty = 0;
            PcQty = 0;
            Weight = 0;
        }

        private async void Add()
        {
            if (SelectedItem == null)
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "Please select an item.", ErrorOptions.TEXT);
                page.SearchFocus();
                return;
            }

            List<Control> control = await App.ItemRepo.GetControlData();
            InvTrx invTrx = new InvTrx();
            invTrx.ItemId = SelectedItem.ItemId;
            // With no control row, TruckRteWhseId keeps its default value.
            if (control.Count > 0)
                invTrx.TruckRteWhseId = control[0].TruckRteWhseId;
            // Only the local date is stored, such as "2024-03-05" in yyyy-MM-dd form; the time of
            // day is dropped.
            invTrx.TrxDate = DateTime.Now.ToString("yyyy-MM-dd");
            invTrx.Type = "P";
            invTrx.CaseQty = CsQty;
            invTrx.Qty = PcQty;
            invTrx.Weight = Weight;
            // The count is valued at the item's LastCost at the moment of entry, and Posted 0
            // leaves the row unposted.
            invTrx.Cost = SelectedItem.LastCost;
            invTrx.Posted = 0;
            await App.ItemRepo.InsertInventoryTransactionAsync(invTrx);

            // Clears the selection and quantities and returns focus to the search box for the next
            // count.
            Clear();
            page.SearchFocus();
        }

        /// <summary>
        /// Selects the item whose UPC (or chain item code) was scanned.
        /// </summary>
        public async void ScanBarcode(string data)
        {
            Items found = await App.ItemRepo.GetItemByBarcode(data);

            // The lookup finishes on whatever thread the await resumes on, so the selection and
            // the alert are moved to the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (found != null)
                    SelectedItem = found;
                else
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "No item found.", ErrorOptions.TEXT);
            });
        }

        public List<Items> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                OnPropertyChanged("Items");
            }
        }

        public Items SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
                // A null selection leaves EntryItem unchanged; Clear blanks it separately.
                if (value != null)
                {
                    EntryItem = value.ItemDisplay;
                    SearchItemsVisible = false;
                }
            }
        }

        public string EntryItem
        {
            get
            {
                return entryItem;
            }
            set
            {
                entryItem = value;
                OnPropertyChanged("EntryItem");
            }
        }

        public bool SearchItemsVisible
        {
            get
            {
                return searchItemsVisible;
            }
            set
            {
                searchItemsVisible = value;
                OnPropertyChanged("SearchItemsVisible");
            }
        }

        public int CsQty
        {
            get
            {
                return csQty;
            }
            set
            {
                csQty = value;
                OnPropertyChanged("CsQty");
            }
        }

        public int PcQty
        {
            get
            {
                return pcQty;
            }
            set
            {
                pcQty = value;
                OnPropertyChanged("PcQty");
            }
        }

        public double Weight
        {
            get
            {
                return weight;
            }
            set
            {
                weight = value;
                OnPropertyChanged("Weight");
            }
        }
    }
}
