/*
 * Keeps every customer from the repository in allCustomers and publishes a filtered copy through
 * Customers, which the bound list reads. Filter rebuilds that copy from scratch after loading, on
 * each search command, and whenever SelectedChain is set. The search text reaches Filter through
 * SearchCommand's parameter.
 */
using MobileAppExercise.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// The customer list, filtered by the search text and the chosen chain; Customer is the one
    /// the details page shows.
    /// </summary>
    public class CustomerViewModel : BaseViewModel
    {
        List<Customers> allCustomers = new List<Customers>();
        IEnumerable<Customers> customers;
        string searchText;
        Chains selectedChain;
        Customers customer;

        public CustomerViewModel()
        {
            SearchCommand = new Command(text =>
            {
                // A non-string parameter, such as null, keeps the previous search text and just
                // reruns the filter.
                if (text is string)
                    searchText = (string)text;
                Filter();
            });
            // LoadCustomers is async void, so the constructor returns before the data arrives and
            // Customers stays null until the first Filter.
            LoadCustomers();
        }

        public async void LoadCustomers()
        {
            allCustomers = await App.ItemRepo.GetAllCustomers();
            Filter();
        }

        // Matches name or customer code, ignoring case, within the chosen chain.
        void Filter()
        {
            IEnumerable<Customers> list = allCustomers;
            if (selectedChain != null)
                list = list.Where(x => x.ChainId == selectedChain.ChainId);
            if (!string.IsNullOrEmpty(searchText))
            {
                string text = searchText.ToLower();
                // A null name or code counts as empty and never matches a non-empty search; e.g.
                // text "ab" matches code "XAB1".
                list = list.Where(x => (x.Name ?? "").ToLower().Contains(text) || (x.CustomerCode ?? "").ToLower().Contains(text));
            }
            // ToList fixes the result, so later changes to allCustomers show only after Filter
            // runs again.
            Customers = list.ToList();
        }

        public ICommand SearchCommand { get; }

        public IEnumerable<Customers> Customers
        {
            get => customers;
            set
            {
                customers = value;
                OnPropertyChanged(nameof(Customers));
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                // Setting this does not rerun Filter; the search applies only when SearchCommand
                // executes.
                searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        /// <summary>
        /// Set by the filter popup when it closes; null shows every chain.
        /// </summary>
        public Chains SelectedChain
        {
            get => selectedChain;
            set
            {
                selectedChain = value;
                OnPropertyChanged(nameof(SelectedChain));
                Filter();
            }
        }

        public Customers Customer
        {
            get => customer;
            set
            {
                customer = value;
                OnPropertyChanged(nameof(Customer));
            }
        }
    }
}
