/*
 * Shows a searchable, sortable customer list in a popup for a new-transaction page, using
 * App.ItemRepo for all data. When it appears, it loads every customer, preselects today's route
 * day if any routes exist, and filters by the page's current customer text. Typing refilters by
 * name or customer code, and tapping, selecting or cancelling closes the popup. The second tab
 * lists route customers for the day chosen in the combo box. Sorting comes from a picker, or from
 * the public Sort method this page passes itself to through SortPopup.
 */
using FreshMvvm;
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TabView;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomersPopupView : PopupPage
    {
        NewTransactionPage pg;
        NewTransactionsPageViewModel viewModel;
        /// <summary>
        /// Holds whichever list was loaded last. Both LoadCustomers and the day-of-week handler
        /// overwrite it, so it can hold either all customers or one day's route customers.
        /// </summary>
        List<Customers> Customers;
        /// <summary>
        /// Record the last field and direction passed to Sort, exposed publicly.
        /// </summary>
        public string saveSort;
        public string saveDirection;
       
        public CustomersPopupView(NewTransactionPage page, NewTransactionsPageViewModel viewModel)
        {
            InitializeComponent();

            // The binding context is a separate view model built from the same page and view
            // model, and the fields below keep direct references for the code-behind handlers.
            BindingContext = new CustomersPopupViewModel(page, viewModel);

            pg = page;
            this.viewModel = viewModel;
        }

        protected override async void OnAppearing()
        {
            await LoadCustomers();

            var today = DateTime.Today.DayOfWeek;

            var list = await App.ItemRepo.GetCustRoutes();
            if(list.Count > 0)
            {
                // The DayOfWeek enum runs from Sunday = 0 to Saturday = 6, so on a Wednesday this
                // selects index 3.
                dayOfWeekComboBox.SelectedIndex = (int)today; // WILL ALSO TRIGGER COMBO BOX SELECTION CHANGED EVENT
            }
            else
            {
                // With no customer routes at all, the tab for today's route is hidden.
                todayTabItem.IsVisible = false;
            }

            entrySearch.Text = viewModel.SelectedCustomerText;
            // Runs the filter once with the text carried over from the transaction page.
            Search(viewModel.SelectedCustomerText);


            SortBy sortBy = new SortBy();
            sortPicker.ItemsSource = sortBy.Sort;
            entrySearch.Focus();
        }

        public async Task LoadCustomers()
        {
            Customers = await App.ItemRepo.GetAllCustomers();
            CustomersListView.ItemsSource = Customers;
        }

        private async void CustomersListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        private async void Search(string searchText)
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                var allCustomers = await App.ItemRepo.GetAllCustomersAsync();
                // The match ignores case, so "smi" finds "Smith", and the code is compared as
                // text, so "12" matches code 3120. This reads a fresh list from the repository
                // rather than the cached field, and the filtered result is not stored back in
                // Customers.
                CustomersListView.ItemsSource = allCustomers.Where(x => (x.Name.ToLower().Contains(searchText.ToLower())) || (x.CustomerCode.ToString().ToLower().Contains(searchText.ToLower())));
            }
            else
            {
                // A null or empty search restores the full, unfiltered list.
                await LoadCustomers();
            }
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            // Resets the page's customer text to the placeholder before closing, so no customer
            // stays chosen.
            viewModel.SelectedCustomerText = "-- Select --";
            await PopupNavigation.Instance.PopAsync();
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            Search(e.NewTextValue);
        }

        private async void CustomersListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        private async void Sort_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new SortPopup(this));
        }

        private void sortPicker_SelectionChanged(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            // The picker's items are the three names from SortBy, used directly as the property
            // name to sort on.
            var sortBy = sortPicker.SelectedItem.ToString();

            // Descriptors are added without clearing, so each pick adds another ascending sort
            // level behind the earlier ones.
            CustomersListView.DataSource.SortDescriptors.Add(new SortDescriptor { PropertyName = sortBy, Direction = ListSortDirection.Ascending });
            CustomersListView.RefreshView();
        }

        public void Sort(string sortBy, string direction)
        {
            saveSort = sortBy;
            saveDirection = direction;
            // Clearing first keeps exactly one sort level, and any direction other than "asc"
            // sorts descending.
            CustomersListView.DataSource.SortDescriptors.Clear();
            if(direction == "asc")
                CustomersListView.DataSource.SortDescriptors.Add(new SortDescriptor { PropertyName = sortBy, Direction = ListSortDirection.Ascending });
            else
                CustomersListView.DataSource.SortDescriptors.Add(new SortDescriptor { PropertyName = sortBy, Direction = ListSortDirection.Descending });
        }

        private void entrySearch_Focused(object sender, FocusEventArgs e)
        {
            var entry = sender as Entry;
            this.Dispatcher.BeginInvokeOnMainThread(() => //This is needed, without the invoke the select all will not work
            {
                // A null text is skipped, so nothing is selected on an empty entry.
                if (entry.Text != null)
                {
                    entry.CursorPosition = 0;
                    entry.SelectionLength = entry.Text.Length;
                }
            });
        }

        private async void SfTabView_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            if(e.Index == 0) //FIRST TAB IS SELECTED
            {
                // Returning to the first tab reloads all customers, which also replaces the day's
                // route list held in the field.
                await LoadCustomers();
            }
            else //SECOND TAB IS SELECTED // ROUTES
            {
                dayOfWeekComboBox.SelectedIndex = dayOfWeekComboBox.SelectedIndex;
            }
        }

        private async void DayOfWeek_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // The combo box's selected value, turned into a string, is the day key passed to the
            // repository.
            Customers = await App.ItemRepo.GetCustRoutesByDow(e.Value.ToString());
            CustomersRoutesListView.ItemsSource = Customers;
        }

        /// <summary>
        /// Supplies the fixed list of sortable property names shown in the sort picker.
        /// </summary>
        public class SortBy 
        {
            private ObservableCollection<string> _sort;
            public ObservableCollection<string> Sort
            {
                get { return _sort; }
                set { _sort = value; }
            }

            public SortBy()
            {
                Sort = new ObservableCollection<string>();
                Sort.Add("Name");
                Sort.Add("ItemCode");
                Sort.Add("ChainName");
            }
        }

    }
}
