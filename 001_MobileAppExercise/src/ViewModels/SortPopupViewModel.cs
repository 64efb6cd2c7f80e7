/*
 * Supplies the list of sort options for a sort popup and tracks which option is marked as chosen.
 * The constructor used records the host page; SortSet then fills Sort and marks any entry matching
 * that host's saved sort. Setting SelectedItem then keeps at most one entry marked.
 */
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MobileAppExercise.ViewModels
{
    public class SortPopupViewModel : BaseViewModel
    {
        NewTransactionsPageViewModel viewModel;
        CustomersPopupView customersPopupView;
        ItemsPopupView itemsPopupView;
        ReviewPage reviewPage;

        ObservableCollection<Sort> sort;
        Sort selectedItem;

        public SortPopupViewModel()
        {
        }

        public SortPopupViewModel(CustomersPopupView page)
        {
            customersPopupView = page;
        }
        public SortPopupViewModel(ItemsPopupView page)
        {
            itemsPopupView = page;
        }
        public SortPopupViewModel(ReviewPage page)
        {
            reviewPage = page;
        }

        /// <summary>
        /// Replaces Sort with the given entries in their order. Entries that do not match the saved
        /// sort keep whatever isSelected value they already had. With the parameterless constructor
        /// no host is set, so nothing is marked here.
        /// </summary>
        public void SortSet(List<Sort> sorts)
        {
            Sort = new ObservableCollection<Sort>();

            foreach (Sort s in sorts)
            {
                if (customersPopupView != null)
                    if (s.SortBy == customersPopupView.saveSort)
                        s.isSelected = true;
                if (itemsPopupView != null)
                    if (s.SortBy == itemsPopupView.saveSort)
                        s.isSelected = true;
                if (reviewPage != null)
                    if (s.SortBy == reviewPage.saveSort)
                        s.isSelected = true;

                Sort.Add(s);
            }
        }


        #region Accessors
        public ObservableCollection<Sort> Sort
        {
            get => sort;
            set
            {
                sort = value;
                OnPropertyChanged("Sort");
            }
        }

        public Sort SelectedItem
        {
            get => selectedItem;
            set
            {
                // All flags are cleared first, so picking entry B after A leaves only B marked;
                // assigning null leaves none marked.
                selectedItem = value;

                if (Sort != null)
                    foreach (Sort s in Sort)
                    {
                        s.isSelected = false;
                    }

                if(selectedItem != null)
                    selectedItem.isSelected = true;
                
                OnPropertyChanged("SelectedItem");
            }
        }
        #endregion
    }
}
