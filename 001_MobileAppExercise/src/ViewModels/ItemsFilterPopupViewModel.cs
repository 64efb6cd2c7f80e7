/*
 * Holds the category list and the current choice for the item list's filter popup. The constructor
 * wires two commands that both close the popup; Reset clears the choice first. It then starts
 * loading categories from the item repository without awaiting the load, so ItemCategories stays
 * null until the repository answers.
 */
using MobileAppExercise.Models;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// The category picker of the item list's filter sheet. The popup hands SelectedItemCategory
    /// to the list when it closes.
    /// </summary>
    public class ItemsFilterPopupViewModel : BaseViewModel
    {
        BHItemsViewModel itemsViewModel;
        IEnumerable<ItemCategories> itemCategories;
        ItemCategories selectedItemCategory;

        public ItemsFilterPopupViewModel(BHItemsViewModel itemsViewModel)
        {
            this.itemsViewModel = itemsViewModel;
            ResetFiltersCommand = new Command(async () =>
            {
                // Clearing before the pop means the popup closes with SelectedItemCategory null.
                SelectedItemCategory = null;
                await PopupNavigation.Instance.PopAsync(true);
            });
            ApplyFiltersCommand = new Command(async () =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            });
            LoadItemCategories();
        }

        /// <summary>
        /// Runs unawaited from the constructor. If the fresh list has no row with the old
        /// ItemCatId, the ?? keeps the old object as the choice.
        /// </summary>
        async void LoadItemCategories()
        {
            var categories = await App.ItemRepo.GetAllItemCategories();
            // The category chosen before is shown as the same row of the fresh list.
            if (selectedItemCategory != null)
                SelectedItemCategory = categories.FirstOrDefault(x => x.ItemCatId == selectedItemCategory.ItemCatId) ?? selectedItemCategory;
            // The list is assigned after the choice is settled, so a picker bound to both finds
            // its selected row already in the list it receives.
            ItemCategories = categories;
        }

        public ICommand ResetFiltersCommand { get; }
        public ICommand ApplyFiltersCommand { get; }

        public IEnumerable<ItemCategories> ItemCategories
        {
            get => itemCategories;
            set
            {
                itemCategories = value;
                OnPropertyChanged(nameof(ItemCategories));
            }
        }

        public ItemCategories SelectedItemCategory
        {
            get => selectedItemCategory;
            set
            {
                selectedItemCategory = value;
                OnPropertyChanged(nameof(SelectedItemCategory));
            }
        }
    }
}
