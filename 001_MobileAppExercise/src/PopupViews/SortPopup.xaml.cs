/*
 * A sort-options popup that can be opened from one of four callers: a customers popup, an items
 * popup, a review page or a transactions page. Each constructor stores its caller, records which
 * kind it is in a string tag and binds a new SortPopupViewModel. Three constructors also preset
 * the direction picker from the caller's saved direction. When the popup appears, the tag selects
 * the list of sortable fields handed to the view model. Tapping a field calls the caller's Sort
 * with a field key and "asc" or "desc" taken from the picker, then closes the popup.
 */
using FreshMvvm;
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Converters.TypeConverters;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SortPopup : Rg.Plugins.Popup.Pages.PopupPage
	{
        /// <summary>
        /// Each instance sets only the one caller reference that matches its constructor. The other
        /// three stay null, so every branch on `from` must use only its own reference.
        /// </summary>
        public CustomersPopupView customersPopupView;
        public ItemsPopupView itemsPopupView;
        Views.TransactionsPage transactionsPage;
        Views.ReviewPage reviewPage;

        /// <summary>
        /// Every branch below compares against these exact strings. Any value other than
        /// "customers", "items" or "transactionsPage" falls through to the review branch.
        /// </summary>
        string from; //customers, items, review or transactionsPage

        SortPopupViewModel thisViewModel;

        public SortPopup (CustomersPopupView popupPage)
		{
			InitializeComponent ();
            customersPopupView = popupPage;
            from = "customers";

            // The picker uses index 0 for ascending and 1 for descending. For any saved direction
            // other than "desc", the picker keeps whatever index it has after InitializeComponent.
            if (popupPage.saveDirection == "desc")
            {
                // This has to run after InitializeComponent, because that call creates the `sort`
                // control.
                sort.SelectedIndex = 1;
            }

            BindingContext = thisViewModel = new SortPopupViewModel(popupPage);
		}

        public SortPopup(ItemsPopupView popupPage)
        {
            InitializeComponent();
            itemsPopupView = popupPage;
            from = "items";

            if (popupPage.saveDirection == "desc")
            {
                sort.SelectedIndex = 1;
            }

            BindingContext = thisViewModel = new SortPopupViewModel(popupPage);
        }

        public SortPopup(Views.ReviewPage reviewPage)
        {
            InitializeComponent();
            this.reviewPage = reviewPage;
            from = "review";

            if (reviewPage.saveDirection == "desc")
            {
                sort.SelectedIndex = 1;
            }

            BindingContext = thisViewModel = new SortPopupViewModel(reviewPage);
        }

        /// <summary>
        /// Unlike the other constructors, this one reads no saved direction, so the picker starts
        /// at its initial index. The view model is also built without a caller.
        /// </summary>
        public SortPopup(Views.TransactionsPage transactionsPage)
        {
            InitializeComponent();
            this.transactionsPage = transactionsPage;
            from = "transactionsPage";

            BindingContext = thisViewModel = new SortPopupViewModel();
        }

        protected override void OnAppearing()
        {            
            List<Sort> sortList;

            // In each list, SortBy is the key passed to the caller's Sort and SortByText is the
            // label shown to the user.
            if (from == "customers")
            {
                sortList = new List<Sort>()
                {
                    new Sort()
                    {
                        SortBy = "Name",
                        SortByText = "Name"
                    },
                    new Sort()
                    {
                        SortBy = "CustomerCode",
                        SortByText = "Customer Code"
                    },
                    new Sort()
                    {
                        SortBy = "ChainName",
                        SortByText = "Chain"
                    }
                };

            }
            else if (from == "items")
            {
                sortList = new List<Sort>()
                {
                    new Sort()
                    {
                        SortBy = "Description",
                        SortByText = "Description"
                    },
                    new Sort()
                    {
                        SortBy = "ItemCode",
                        SortByText = "Item Code"
                    }
                };
            }
            else if (from == "transactionsPage")
            {
                sortList = new List<Sort>()
                {
                    new Sort()
                    {
                        SortBy = "PrtFlag",
                        SortByText = "PrtFlag",
                    },
                    new Sort()
                    {
                        SortBy = "RefNo",
                        SortByText = "RefNo",
                    },
                };
            }
            else
            {
                // This branch covers "review" and any other tag value.
                sortList = new List<Sort>()
                {
                    new Sort()
                    {
                        SortBy = "LineNum",
                        SortByText = "Line Number"
                    },
                    new Sort()
                    {
                        SortBy = "ItemDisplay",
                        SortByText = "Item"
                    },
                    new Sort()
                    {
                        SortBy = "ExtPrice",
                        SortByText = "Price"
                    }
                };
            }

            // The list is rebuilt and handed over each time the popup appears, not once in the
            // constructor.
            thisViewModel.SortSet(sortList);
        }

        async void Sort_Tapped(object sender, EventArgs e)
        {
            // The sort key comes from the tapped Label's displayed text. For an entry such as
            // SortBy "CustomerCode", that text is "Customer Code", not the SortBy value.
            var sortBy = ((sender as Label).Text);

            if (from == "customers")
            {
                // Index 0 sends "asc". Any other index, including -1 when nothing is selected,
                // sends "desc".
                if (sort.SelectedIndex == 0)
                {
                    customersPopupView.Sort(sortBy, "asc");
                }
                else
                {
                    customersPopupView.Sort(sortBy, "desc");
                }
            }
            else if (from == "items")
            {
                if (sort.SelectedIndex == 0)
                {
                    itemsPopupView.Sort(sortBy, "asc");
                }
                else
                {
                    itemsPopupView.Sort(sortBy, "desc");
                }
            }
            else if (from == "transactionsPage")
            {
                // This uses the same index-to-direction mapping as the other branches, written as
                // a conditional expression.
                transactionsPage.Sort(sortBy, sort.SelectedIndex == 0 ? "asc" : "desc");
            }
            else
            {
                if (sort.SelectedIndex == 0)
                {
                    reviewPage.Sort(sortBy, "asc");
                }
                else
                {
                    reviewPage.Sort(sortBy, "desc");
                }
            }

            // The popup is closed only after the caller's Sort has returned.
            await PopupNavigation.Instance.PopAsync();
        }

        async void SortItem_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Here the key is the SortBy value of the list view's selected Sort, not its displayed
            // text. It is read from SelectedItem rather than from the event arguments.
            var sortBy = ((sortListView.SelectedItem) as Sort).SortBy;

            if (from == "customers")
            {
                if (sort.SelectedIndex == 0)
                {
                    customersPopupView.Sort(sortBy, "asc");
                }
                else
                {
                    customersPopupView.Sort(sortBy, "desc");
                }
            }
            else if (from == "items")
            {
                if (sort.SelectedIndex == 0)
                {
                    itemsPopupView.Sort(sortBy, "asc");
                }
                else
                {
                    itemsPopupView.Sort(sortBy, "desc");
                }
            }
            else if (from == "transactionsPage")
            {
                // This repeats the mapping: index 0 gives "asc" and anything else gives "desc".
                transactionsPage.Sort(sortBy, sort.SelectedIndex == 0 ? "asc" : "desc");
            }
            else
            {
                if (sort.SelectedIndex == 0)
                {
                    reviewPage.Sort(sortBy, "asc");
                }
                else
                {
                    reviewPage.Sort(sortBy, "desc");
                }
            }

            // The popup is removed from the popup navigation stack once the caller has sorted.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
