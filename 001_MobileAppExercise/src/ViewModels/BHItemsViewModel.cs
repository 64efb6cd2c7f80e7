/*
 * Serves two screens. The parameterless constructor loads every item with its category and filters
 * it. The Item constructor shows one item and loads its category list. Filter rebuilds Items from
 * allItems by applying the chosen category first and then the search text. Setting
 * SelectedItemCategory refilters at once. Setting SearchText only stores the text, and the list
 * changes when SearchCommand runs.
 */
using MobileAppExercise.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// The item list (grouped by category, with quantity on hand), filtered by the search text and
    /// the chosen category; or, built with an item, that item's details.
    /// </summary>
    public class BHItemsViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts empty, so a Filter call before loading finishes yields an empty list instead of
        /// throwing.
        /// </summary>
        List<ItemsDisplay> allItems = new List<ItemsDisplay>();
        IEnumerable<ItemsDisplay> items;
        string searchText;
        ItemCategories selectedItemCategory;
        Items item;
        List<ItemCategories> itemCat;

        public BHItemsViewModel()
        {
            SearchCommand = new Command(text =>
            {
                // A non-string parameter, such as null, keeps the previous search text but still
                // refilters.
                if (text is string)
                    searchText = (string)text;
                Filter();
            });
            LoadItems();
        }

        public BHItemsViewModel(Items item)
        {
            Item = item;
            LoadItemCategory();
        }

        public async void LoadItems()
        {
            allItems = await App.ItemRepo.GetAllItemsWithCategory();
            Filter();
        }

        async void LoadItemCategory()
        {
            // Loads by the item's category id; the repository returns a list, which is bound as
            // ItemCat.
            ItemCat = await App.ItemRepo.GetItemCategoryAsync(item.ItemCatId);
        }

        // Matches description or item code, ignoring case, within the chosen category.
        void Filter()
        {
            IEnumerable<ItemsDisplay> list = allItems;
            if (selectedItemCategory != null)
                list = list.Where(x => x.ItemCatId == selectedItemCategory.ItemCatId);
            if (!string.IsNullOrEmpty(searchText))
            {
                string text = searchText.ToLower();
                // Null descriptions or codes count as empty text. For example, the search "ab"
                // matches ItemCode "XAB1" because both sides are lowered.
                list = list.Where(x => (x.Description ?? "").ToLower().Contains(text) || (x.ItemCode ?? "").ToLower().Contains(text));
            }
            // ToList evaluates the query now. Left deferred, the category lambda would read
            // selectedItemCategory at display time, not at filter time.
            Items = list.ToList();
        }

        public ICommand SearchCommand { get; }

        public IEnumerable<ItemsDisplay> Items
        {
            get => items;
            set
            {
                items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                // Does not call Filter; the shown list updates only when SearchCommand executes.
                searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        /// <summary>
        /// Set by the filter popup when it closes; null shows every category.
        /// </summary>
        public ItemCategories SelectedItemCategory
        {
            get => selectedItemCategory;
            set
            {
                selectedItemCategory = value;
                OnPropertyChanged(nameof(SelectedItemCategory));
                Filter();
            }
        }

        public Items Item
        {
            get => item;
            set
            {
                item = value;
                OnPropertyChanged(nameof(Item));
            }
        }

        public List<ItemCategories> ItemCat
        {
            get => itemCat;
            set
            {
                itemCat = value;
                OnPropertyChanged(nameof(ItemCat));
            }
        }
    }
}
