/*
 * Loads sales header display rows from App.ItemRepo and exposes a searched subset of them as
 * Transaction for the page to bind. LoadTransaction picks one repository query, with the Today
 * switch taking priority over SelectedFilter, stores the whole result in loaded and then reapplies
 * the current SearchText. Searching only filters loaded in memory, so typing never re-queries the
 * repository. The Toggled setter and RefreshCommand both reload. The SelectedFilter setter only
 * raises its change, so whoever changes the filter has to call LoadTransaction afterwards.
 * Processing switches the print overlay, dim and lock state together.
 */
using MobileAppExercise.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// Backs the home list of route transactions (grouped by Type on the page), its Today switch,
    /// search, filter popup, pull-to-refresh and the printing overlay.
    /// </summary>
    public class TransactionsViewModel : BaseViewModel
    {
        /// <summary>
        /// The page passed to the constructor, kept as a public field.
        /// </summary>
        public Views.TransactionsPage page;
        /// <summary>
        /// Backing store for Transaction, the list the page shows after the search is applied.
        /// </summary>
        IEnumerable<SlsHdrDisplay> transaction;
        /// <summary>
        /// Last full result from the repository; Searching filters this list and never re-queries.
        /// It starts empty, so a search before the first load yields an empty list.
        /// </summary>
        List<SlsHdrDisplay> loaded = new List<SlsHdrDisplay>();
        string searchText;
        /// <summary>
        /// "All" has no case of its own in LoadTransaction and falls to the default query, as does
        /// any value not in Filters.
        /// </summary>
        string selectedFilter = "All";
        bool searchVisible;
        /// <summary>
        /// Processing sets this false while a print runs, so the filter control is locked.
        /// </summary>
        bool filterEnabled = true;
        bool toggled;
        bool isRefreshing;
        bool printing;
        /// <summary>
        /// Full opacity; Processing drops it to 0.3 during a print.
        /// </summary>
        double opacity = 1;
        FontAttributes showTodayBold = FontAttributes.None;

        public TransactionsViewModel(Views.TransactionsPage page)
        {
            this.page = page;
            SearchingCommand = new Command<string>(text => Searching(text));
            RefreshCommand = new Command(() =>
            {
                // LoadTransaction is async void and returns to this lambda at its first await, so
                // IsRefreshing is cleared on the next line while the query may still be running.
                LoadTransaction();
                IsRefreshing = false;
            });
        }

        public ICommand SearchingCommand { get; }
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// The choices the filter popup offers; SelectedFilter holds one of them.
        /// </summary>
        public List<string> Filters { get; } = new List<string>
        {
            "All", "Orders", "Invoices", "Returns", "Payments", "Incomplete", "Completed Invoices", "Voided"
        };

        public async void LoadTransaction()
        {
            List<SlsHdrDisplay> list;

            if (Toggled)
            {
                // The start and end bounds are the same day string, so the ship-date range covers
                // only today.
                var today = DateTime.Today.ToString("yyyy-MM-dd");
                list = await App.ItemRepo.GetTransactionsByShipDate(today, today);
            }
            else
            {
                // Cases match the Filters strings exactly; a renamed filter entry would silently
                // use the default query.
                switch (SelectedFilter)
                {
                    case "Orders":
                        list = await App.ItemRepo.GetAllOrders();
                        break;
                    case "Invoices":
                        list = await App.ItemRepo.GetAllInvoices();
                        break;
                    case "Returns":
                        list = await App.ItemRepo.GetAllReturns();
                        break;
                    case "Payments":
                        list = await App.ItemRepo.GetAllPayments();
                        break;
                    case "Incomplete":
                        list = await App.ItemRepo.GetAllIncompleteTransactions();
                        break;
                    case "Completed Invoices":
                        list = await App.ItemRepo.GetAllCompletedInvoices();
                        break;
                    case "Voided":
                        list = await App.ItemRepo.GetVoidedTransactions();
                        break;
                    default:
                        list = await App.ItemRepo.GetSlsHdrDisplayAsync();
                        break;
                }
            }

            // Replacing loaded and then re-running Searching keeps any typed search in force after
            // a reload or a filter change.
            loaded = list;
            Searching(SearchText);
        }

        /// <summary>
        /// Narrows the loaded list to rows whose customer name, customer code or reference number
        /// contains the text, ignoring case; empty text shows the whole list.
        /// </summary>
        public void Searching(string text)
        {
            // Null or empty text assigns loaded itself, so no copy is made. Whitespace-only text
            // is not empty and filters on the spaces.
            if (string.IsNullOrEmpty(text))
            {
                Transaction = loaded;
                return;
            }

            // Both sides are lowered, so matching ignores case: text "AB" matches a RefNo of
            // "x-ab1".
            var lower = text.ToLower();
            // Rows with a null field are tested on their other fields only. ToList fixes the
            // result, so later changes to loaded do not alter what is shown.
            Transaction = loaded.Where(x => (x.Name != null && x.Name.ToLower().Contains(lower))
                || (x.CustomerCode != null && x.CustomerCode.ToLower().Contains(lower))
                || (x.RefNo != null && x.RefNo.ToLower().Contains(lower))).ToList();
        }

        /// <summary>
        /// Shows or hides the printing overlay and dims and locks the list while a print runs.
        /// </summary>
        public void Processing(bool processing)
        {
            // The three values change together; calling with false restores the defaults the
            // fields start with.
            Printing = processing;
            Opacity = processing ? 0.3 : 1;
            FilterEnabled = !processing;
        }

        #region Accessors
        public IEnumerable<SlsHdrDisplay> Transaction
        {
            get => transaction;
            set
            {
                transaction = value;
                // The name string has to equal the property name, or bindings on Transaction never
                // refresh; the other setters below follow the same rule.
                OnPropertyChanged("Transaction");
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        public string SelectedFilter
        {
            get => selectedFilter;
            set
            {
                selectedFilter = value;
                OnPropertyChanged("SelectedFilter");
            }
        }

        public bool SearchVisible
        {
            get => searchVisible;
            set
            {
                searchVisible = value;
                OnPropertyChanged("SearchVisible");
            }
        }

        public bool FilterEnabled
        {
            get => filterEnabled;
            set
            {
                filterEnabled = value;
                OnPropertyChanged("FilterEnabled");
            }
        }

        /// <summary>
        /// The Today switch: on lists only the transactions shipping today.
        /// </summary>
        public bool Toggled
        {
            get => toggled;
            set
            {
                // Returning on an unchanged value stops a binding that writes back the same state
                // from triggering a reload.
                if (toggled == value)
                    return;

                toggled = value;
                // The Today label turns bold while the switch is on.
                ShowTodayBold = toggled ? FontAttributes.Bold : FontAttributes.None;
                OnPropertyChanged("Toggled");
                // The reload runs after the change is raised, and LoadTransaction reads Toggled to
                // choose the today-only query.
                LoadTransaction();
            }
        }

        public FontAttributes ShowTodayBold
        {
            get => showTodayBold;
            set
            {
                showTodayBold = value;
                OnPropertyChanged("ShowTodayBold");
            }
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public bool Printing
        {
            get => printing;
            set
            {
                printing = value;
                OnPropertyChanged("Printing");
            }
        }

        public double Opacity
        {
            get => opacity;
            set
            {
                opacity = value;
                OnPropertyChanged("Opacity");
            }
        }
        #endregion
    }
}
