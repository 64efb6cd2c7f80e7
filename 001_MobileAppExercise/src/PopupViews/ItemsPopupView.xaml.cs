/*
 * Shows a searchable, sortable item picker popup over a line-item, inventory line-item or
 * inventory-transfer page. The constructor used decides which page or view model is stored, and
 * the Cancel and ItemTapped handlers use those stored fields to pick which page gets focus back.
 * Typing filters the view model's `items` collection into its `Items` property. Pressing Enter
 * also picks the item when exactly one item matches exactly. Sorting goes through SortPopup, which
 * is given this instance and calls Sort.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using MobileAppExercise.Models;
using Rg.Plugins.Popup.Services;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsPopupView : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Last sort property and direction passed to Sort, kept public on the popup instance.
        /// </summary>
        public string saveSort;
        public string saveDirection;

        ItemsPopupViewModel popViewModel;
        LineItemViewModel lineItemViewModel;
        LineItemPage page;
        InventoryLineItemPage invPage;
        InventoryTransferPage invTransferPage;
        /// <summary>
        /// True for the two inventory constructors; when invTransferPage is null, it sends focus
        /// handling to invPage instead of the line-item page.
        /// </summary>
        bool inventory;

        /// <summary>
        /// Stores only the view model; page stays null, unlike the other line-item constructor.
        /// </summary>
        public ItemsPopupView(LineItemViewModel viewModel)
        {
            InitializeComponent();

            lineItemViewModel = viewModel;
            BindingContext = popViewModel = new ItemsPopupViewModel(viewModel);
        }

        public ItemsPopupView(LineItemViewModel viewModel, LineItemPage page)
        {
            inventory = false;
            InitializeComponent();

            lineItemViewModel = viewModel;
            this.page = page;

            BindingContext = popViewModel = new ItemsPopupViewModel(viewModel);
        }

        public ItemsPopupView(InventoryLineItemViewModel viewModel, InventoryLineItemPage page)
        {
            inventory = true;
            InitializeComponent();

            invPage = page;
            BindingContext = popViewModel = new ItemsPopupViewModel(viewModel);
        }

        public ItemsPopupView(InventoryTransfersViewModel viewModel, InventoryTransferPage page)
        {
            inventory = true;
            InitializeComponent();

            invTransferPage = page;
            BindingContext = popViewModel = new ItemsPopupViewModel(viewModel);
        }

        /// <summary>
        /// Focus is requested 200 ms after the popup appears rather than at once.
        /// </summary>
        protected async override void OnAppearing()
        {
            await Task.Delay(200);
            entrySearch.Focus();
        }

        async void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {

        }

        async void ItemsListView_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        async void Cancel_Clicked(System.Object sender, System.EventArgs e)
        {
            if (invTransferPage != null)
            {
                invTransferPage.EntryFocus();
            }
            else if (inventory)
            {
                invPage.EntryFocus();
            }
            else
            {
                lineItemViewModel.page.SearchFocus();
            }
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Filters the same way as entrySearch_TextChanged, then looks for exact matches. An exact
        /// match is a lowercase Description equal to the text, or an ItemCode string equal to it.
        /// If there is exactly one, it becomes SelectedItem and the popup closes. Zero or several
        /// exact matches give an error alert. For example, "cable" with the descriptions "Cable"
        /// and "Cable Tie" has one exact match, so it is selected.
        /// </summary>
        async void entrySearch_Completed(System.Object sender, System.EventArgs e)
        {
            if (!string.IsNullOrEmpty(entrySearch.Text))
            {
                var matchingItems = popViewModel.items.Where(w =>
                      w.Description.ToLower().Contains(entrySearch.Text.ToLower()) ||
                      w.ItemCode.ToString().Contains(entrySearch.Text) ||
                      w.ItemDisplay.ToLower().Contains(entrySearch.Text.ToLower())).ToList();

                popViewModel.Items = new ObservableCollection<Items>(matchingItems);

                if (popViewModel.items.Where(x => x.Description.ToLower().Equals(entrySearch.Text.ToLower()) || x.ItemCode.ToString().ToLower().Equals(entrySearch.Text.ToLower())).ToList().Count == 1)
                {
                    popViewModel.SelectedItem = popViewModel.items.Where(x => x.Description.ToLower().Equals(entrySearch.Text.ToLower()) || x.ItemCode.ToString().ToLower().Equals(entrySearch.Text.ToLower())).ToList()[0];

                    await PopupNavigation.Instance.PopAsync();

                }
                else
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "No item found.");
                    entrySearch.Focus();

                    // Blocks until the full item list is reloaded into `items`, so the next search
                    // starts from every item rather than the filtered set.
                    Task.Run(async () => popViewModel.items = new ObservableCollection<Items>(await App.ItemRepo.GetAllItemsAsync())).Wait();
                }
            }
            else
            {
                Task.Run(async () => popViewModel.items = new ObservableCollection<Items>(await App.ItemRepo.GetAllItemsAsync())).Wait();
            }
        }

        /// <summary>
        /// Each keystroke filters `items` (case-insensitive on Description and ItemDisplay,
        /// case-sensitive on the ItemCode string) and publishes the result through `Items`.
        /// Clearing the text reloads every item from the repository.
        /// </summary>
        void entrySearch_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(entrySearch.Text))
            {
                var matchingItems = popViewModel.items.Where(w =>
                      w.Description.ToLower().Contains(entrySearch.Text.ToLower()) ||
                      w.ItemCode.ToString().Contains(entrySearch.Text) ||
                      w.ItemDisplay.ToLower().Contains(entrySearch.Text.ToLower())).ToList();

                popViewModel.Items = new ObservableCollection<Items>(matchingItems);
            }
            else
            {
                Task.Run(async () => popViewModel.items = new ObservableCollection<Items>(await App.ItemRepo.GetAllItemsAsync())).Wait();
            }
        }

        /// <summary>
        /// Replaces any existing sort descriptor with one on the given property. Only the exact
        /// string "asc" sorts ascending; any other value, including null, sorts descending.
        /// </summary>
        public void Sort(string sortBy, string direction)
        {
            this.saveSort = sortBy;
            this.saveDirection = direction;

            itemsListView.DataSource.SortDescriptors.Clear();

            if (direction == "asc")
            {
                itemsListView.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor
                {
                    PropertyName = sortBy,
                    Direction = Syncfusion.DataSource.ListSortDirection.Ascending
                });
            }
            else
            {
                itemsListView.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor
                {
                    PropertyName = sortBy,
                    Direction = Syncfusion.DataSource.ListSortDirection.Descending
                });
            }
        }

        /// <summary>
        /// The popup is popped before focus moves, so the target page gets focus after the popup is
        /// gone. invTransferPage is checked first, then the inventory flag, then the line-item
        /// page.
        /// </summary>
        async void itemsListView_ItemTapped(System.Object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();

            if (invTransferPage != null)
            {
                invTransferPage.CaseFocus();
            }
            else if (inventory)
            {
                invPage.CaseFocus();
            }
            else
            {
                // Passes the selected item's deftype so the line-item page can choose which entry
                // to focus.
                page.EntryFocus(lineItemViewModel.SelectItem.deftype);
            }
        }

        async void Sort_Clicked(System.Object sender, System.EventArgs e)
        {
            // Passes this popup so SortPopup can call Sort on it.
            await PopupNavigation.Instance.PushAsync(new SortPopup(this));
        }

        void entrySearch_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Runs on the main thread and selects the whole text from position 0, so new typing
            // replaces the previous search. Null text is skipped because Length is read.
            this.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                if (entrySearch.Text != null)
                {
                    entrySearch.CursorPosition = 0;
                    entrySearch.SelectionLength = entrySearch.Text.Length;
                }
            });
        }

        async void Close_Clicked(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
