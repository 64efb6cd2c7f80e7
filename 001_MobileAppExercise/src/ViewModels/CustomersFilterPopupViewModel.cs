/*
 * Loads the chain list for the filter popup and holds the chain the user picks. All three commands
 * close the popup with an animated PopAsync; only Reset changes the selection first, clearing it
 * so the list shows every chain.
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
    /// The chain picker of the customer list's filter sheet. The popup hands SelectedChain to the
    /// list when it closes.
    /// </summary>
    public class CustomersFilterPopupViewModel : BaseViewModel
    {
        CustomerViewModel customerViewModel;
        IEnumerable<Chains> chains;
        Chains selectedChain;

        public CustomersFilterPopupViewModel(CustomerViewModel customerViewModel)
        {
            this.customerViewModel = customerViewModel;
            CloseCommand = new Command(async () =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            });
            ResetFiltersCommand = new Command(async () =>
            {
                // Clearing before popping means the value read when the popup closes is already
                // null.
                SelectedChain = null;
                await PopupNavigation.Instance.PopAsync(true);
            });
            ApplyFiltersCommand = new Command(async () =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            });
            // LoadChains is async void and starts from the constructor, so Chains is null until
            // the repository call completes.
            LoadChains();
        }

        async void LoadChains()
        {
            var list = await App.ItemRepo.GetAllChains();
            // The chain chosen before is shown as the same row of the fresh list.
            if (selectedChain != null)
                SelectedChain = list.FirstOrDefault(x => x.ChainId == selectedChain.ChainId) ?? selectedChain;
            Chains = list;
        }

        public ICommand CloseCommand { get; }
        public ICommand ResetFiltersCommand { get; }
        public ICommand ApplyFiltersCommand { get; }

        public IEnumerable<Chains> Chains
        {
            get => chains;
            set
            {
                chains = value;
                OnPropertyChanged(nameof(Chains));
            }
        }

        public Chains SelectedChain
        {
            get => selectedChain;
            set
            {
                selectedChain = value;
                OnPropertyChanged(nameof(SelectedChain));
            }
        }
    }
}
