/*
 * Backs an item-picking popup that can be opened from a line-item editor, an inventory line-item
 * editor or an inventory transfer screen. Each constructor records its owner, loads every item
 * from the repository while blocking, copies the items into the displayed collection, then seeds
 * the search text from the owner's EntryItem and filters at once. Searching narrows the displayed
 * list and an empty search reloads it. Setting SelectedItem passes the chosen item back to
 * whichever owner was recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MobileAppExercise.Models;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using Syncfusion.DataSource.Extensions;


namespace MobileAppExercise.ViewModels
{
    public class ItemsPopupViewModel : BaseViewModel
    {
        LineItemViewModel viewModel;
        InventoryLineItemViewModel invViewModel;
        InventoryTransfersViewModel invTransferModel;
        /// <summary>
        /// items keeps the full list loaded from the repository, while shownItems is the list the
        /// popup binds to and filtering replaces.
        /// </summary>
        public ObservableCollection<Items> items = null;
        ObservableCollection<Items> shownItems;
        public Items selectedItem;
        string searchText;
        /// <summary>
        /// When false, only viewModel is set. When true, exactly one of invViewModel or
        /// invTransferModel is set, depending on which constructor ran.
        /// </summary>
        bool inventory;

        public ItemsPopupViewModel(LineItemViewModel vm)
        {
            inventory = false;
            viewModel = vm;
            this.viewModel.NoEdit();

            // The lambda reads the searchText field when the command runs, so it filters on the
            // latest value bound through SearchText.
            SearchingCommand = new Command(_ => {
                Searching(searchText);
                });

            // Wait blocks until the repository returns, and the lambda assigns the items field, so
            // items is filled before the next line copies it.
            Task.Run<ObservableCollection<Items>>(async () =>
            {
                var allItems = await App.ItemRepo.GetAllItemsAsync();
                return items = new ObservableCollection<Items>(allItems);
            }).Wait();
            // A copy is used so later filtering can replace Items without altering the full list
            // in items.
            Items = new ObservableCollection<Items>(items.ToList());

            SearchText = vm.EntryItem;
            // If EntryItem is "bolt", the popup opens showing only matching items. If it is null
            // or empty, the list is reloaded in full.
            Searching(vm.EntryItem);
        }

        public ItemsPopupViewModel(InventoryLineItemViewModel vm)
        {
            inventory = true;
            invViewModel = vm;

            SearchingCommand = new Command(_ => {
                Searching(searchText);
                });

            Task.Run<ObservableCollection<Items>>(async () =>
            {
                var allItems = await App.ItemRepo.GetAllItemsAsync();
                return items = new ObservableCollection<Items>(allItems);
            }).Wait();
            Items = new ObservableCollection<Items>(items.ToList());

            SearchText = vm.EntryItem;
            Searching(vm.EntryItem);
        }

        public ItemsPopupViewModel(InventoryTransfersViewModel vm)
        {
            inventory = true;
            invTransferModel = vm;

            SearchingCommand = new Command(_ => {
                Searching(searchText);
                });

            Task.Run<ObservableCollection<Items>>(async () =>
            {
                var allItems = await App.ItemRepo.GetAllItemsAsync();
                return items = new ObservableCollection<Items>(allItems);
            }).Wait();
            Items = new ObservableCollection<Items>(items.ToList());

            SearchText = vm.EntryItem;
            Searching(vm.EntryItem);
        }

        public ICommand SearchingCommand { get; }

        void Searching(string text)
        {

            if (!String.IsNullOrEmpty(text))
            {
                if(inventory)
                {
                    // Description and ItemDisplay are lowered on both sides, so those matches
                    // ignore case. ItemCode is compared as plain text, so "12" matches code 3120.
                    List<Items> filteredItems =
                        items.Where(w => w.Description.ToLower().Contains(text.ToLower()) ||
                                    w.ItemCode.ToString().Contains(text) ||
                                    w.ItemDisplay.ToLower().Contains(text.ToLower())).ToList();
                    Items = new ObservableCollection<Items>(filteredItems);

                    if (invViewModel != null)
                    {
                        var filteredTransferItems = invViewModel.Items.Where(
                             x => x.Description.ToLower().Contains(text.ToLower()) ||
                             x.ItemCode.ToString().ToLower().Contains(text.ToLower())).ToList();
                    }

                }
                else
                {
                    List<Items> filteredItems =
                items.Where(w => w.Description.ToLower().Contains(text.ToLower()) ||
                            w.ItemCode.ToString().Contains(text) ||
                            w.ItemDisplay.ToLower().Contains(text.ToLower())).ToList();
                    Items = new ObservableCollection<Items>(filteredItems);

                    var filteredTransferItems = viewModel.items.Where(
                         x => x.Description.ToLower().Contains(text.ToLower()) ||
                         x.ItemCode.ToString().ToLower().Contains(text.ToLower())).ToList();
            }

                
            }
            else
            {
                
                // An empty search fetches the items again instead of reusing the cached list.
                // Items then refers to the same instance as items rather than a copy.
                Task.Run<ObservableCollection<Items>>(async () =>
                {
                    var allItems = await App.ItemRepo.GetAllItemsAsync();
                    return items = new ObservableCollection<Items>(allItems);
                }).Wait();
                Items = items;
            }
        }

        public ObservableCollection<Items> Items
        {
            get { return shownItems; }
            set 
            { 
                shownItems = value;
                // Raising the change for "Items" makes the bound list redraw after each
                // reassignment by the search.
                OnPropertyChanged("Items");
            }
        }
        public Items SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
                if(inventory)
                {
                    // The two checks are independent, so the selection goes to whichever inventory
                    // owner is set, and a null selection is not forwarded.
                    if (selectedItem != null && invViewModel != null)
                    {
                        invViewModel.SelectItem = selectedItem;
                    }
                    if (selectedItem != null && invTransferModel != null)
                    {
                        invTransferModel.SelectItem = selectedItem;
                    }
                }
                else
                {
                    // EntryReadOnly is cleared even when the selection becomes null. Only a
                    // non-null item updates searchItem and SelectItem and hides the entry.
                    viewModel.EntryReadOnly = false;
                    if (selectedItem != null)
                    {
                        viewModel.searchItem = selectedItem;
                        viewModel.SelectItem = selectedItem;
                        viewModel.EntryItemVisible = false;
                    }
                }
            }
        }
        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Setting the text only stores it and notifies the binding. Filtering happens
                // through SearchingCommand or in the constructors.
                searchText = value;
                OnPropertyChanged("SearchText");
            }
        }
    }
}
