/*
 * Shows the lines of one sales transaction for review, sorts them, and lets the user delete lines
 * or open one for editing. Each constructor builds a ReviewViewModel as the binding context and
 * adds toolbar buttons chosen by the transaction type. OnAppearing reads the stored sort style and
 * applies it through Sort, which picks one of two list views by the same type. Taps, swipes and
 * the delete button all go through the shared LineItemViewModel. After a successful delete the
 * view model's UpdateTransaction is called to refresh the view.
 */
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Services;
using Serilog;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewPage : ContentPage
    {
        /// <summary>
        /// Header id of the transaction under review. It is passed on to every LineItemPage opened
        /// from here and to UpdateTransaction after deletes.
        /// </summary>
        int thisSlshdrId;
        /// <summary>
        /// Handed unchanged to each LineItemPage this page opens, so the line entry screen keeps
        /// the same picking mode.
        /// </summary>
        bool isPicking;
        /// <summary>
        /// Shared with the line entry screens. Tapping a row changes its LineType and bSale flags,
        /// deletes go through its DeleteItem, and the exit button calls its Complete.
        /// </summary>
        LineItemViewModel lineItemViewModel;
        /// <summary>
        /// Page's own binding context. TransactionType decides the toolbar buttons, the list view
        /// used, and the navigation targets.
        /// </summary>
        ReviewViewModel viewModel;

        /// <summary>
        /// Sort property and direction most recently passed to Sort. They are public so that other
        /// code holding this page can read them.
        /// </summary>
        public string saveSort;
        public string saveDirection;

        /// <summary>
        /// Builds the review for an existing transaction. The view model receives this page and
        /// lineItemViewModel.lineItemPage, so lineItemViewModel must not be null.
        /// </summary>
        public ReviewPage(int slshdrId, LineItemViewModel lineItemViewModel, bool isPicking, bool editingTransaction)
        {
            InitializeComponent();

            thisSlshdrId = slshdrId;


            this.lineItemViewModel = lineItemViewModel;
            this.isPicking = isPicking;

            // Created before the toolbar is built, because the button commands and the
            // TransactionType test both read from this view model.
            BindingContext = viewModel = new ReviewViewModel(slshdrId, lineItemViewModel, this, lineItemViewModel.lineItemPage);

            // "I" gets invoice buttons, "R" gets return buttons, and any other type, including
            // null, falls through to the order buttons. Priority sets their order from left to
            // right.
            if (viewModel.TransactionType == "I")
            {
                // Clicking runs both PrintCommand and the Print_Clicked handler.
                ToolbarItem printButton = new ToolbarItem()
                {
                    Text = "Print Invoice",
                    IconImageSource = ImageSource.FromFile("edit_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Command = viewModel.PrintCommand,
                    Priority = 0
                };

                // Print_Clicked has no body, so printing is driven by PrintCommand alone.
                printButton.Clicked += Print_Clicked;


                // Has no Command, so the Clicked handler is the only thing it triggers: Complete
                // on the shared line view model.
                ToolbarItem completeButton = new ToolbarItem()
                {
                    Text = "Exit Invoice",
                    IconImageSource = ImageSource.FromFile("arrow_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1
                };

                completeButton.Clicked += Complete_Clicked;

                this.ToolbarItems.Add(printButton);
                this.ToolbarItems.Add(completeButton);
            }
            else if (viewModel.TransactionType == "R")
            {
                // Same as the invoice buttons, apart from the labels.
                ToolbarItem printButton = new ToolbarItem()
                {
                    Text = "Print Return",
                    IconImageSource = ImageSource.FromFile("edit_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Command = viewModel.PrintCommand,
                    Priority = 0
                };

                printButton.Clicked += Print_Clicked;


                ToolbarItem completeButton = new ToolbarItem()
                {
                    Text = "Exit Return",
                    IconImageSource = ImageSource.FromFile("arrow_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1
                };

                completeButton.Clicked += Complete_Clicked;

                this.ToolbarItems.Add(printButton);
                this.ToolbarItems.Add(completeButton);
            }
            else
            {
                // Orders are the only type that gets a pick button, so the exit button moves to
                // priority 2.
                ToolbarItem printButton = new ToolbarItem()
                {
                    Text = "Print Order",
                    IconImageSource = ImageSource.FromFile("example_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Command = viewModel.PrintCommand,
                    Priority = 0
                };

                printButton.Clicked += Print_Clicked;

                // Bound only to PickCommand, with no Clicked handler.
                ToolbarItem pickButton = new ToolbarItem()
                {
                    Text = "Pick Order",
                    IconImageSource = ImageSource.FromFile("example_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Command = viewModel.PickCommand,
                    Priority = 1
                };



                // Ends the order through Complete_Clicked, as the other transaction types do.
                ToolbarItem completeButton = new ToolbarItem()
                {
                    Text = "Exit Order",
                    IconImageSource = ImageSource.FromFile("example_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Priority = 2
                };

                completeButton.Clicked += Complete_Clicked;

                // Added in priority order: print, pick, exit.
                this.ToolbarItems.Add(printButton);
                this.ToolbarItems.Add(pickButton);
                this.ToolbarItems.Add(completeButton);

            }
        }

        /// <summary>
        /// Same as the first constructor, except that the list of under-shipped lines is passed to
        /// the view model. The toolbar logic that follows is identical.
        /// </summary>
        public ReviewPage(int slshdrId, LineItemViewModel lineItemViewModel, bool isPicking, ObservableCollection<MobileAppExercise.Models.SlsLin> underShippedItems)
        {
            InitializeComponent();

            thisSlshdrId = slshdrId;

            this.lineItemViewModel = lineItemViewModel;
            this.isPicking = isPicking;

            // Selects the view model constructor overload that takes the under-shipped lines.
            BindingContext = viewModel = new ReviewViewModel(slshdrId, lineItemViewModel, underShippedItems, this, lineItemViewModel.lineItemPage);

            // Same type test and buttons as in the first constructor.
            if (viewModel.TransactionType == "I")
            {
                ToolbarItem printButton = new ToolbarItem()
                {
                    Text = "Print Invoice",
                    IconImageSource = ImageSource.FromFile("edit_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Command = viewModel.PrintCommand,
                    Priority = 0
                };

                printButton.Clicked += Print_Clicked;


                ToolbarItem completeButton = new ToolbarItem()
                {
                    Text = "Exit Invoice",
                    IconImageSource = ImageSource.FromFile("arrow_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1
                };

                completeButton.Clicked += Complete_Clicked;

                this.ToolbarItems.Add(printButton);
                this.ToolbarItems.Add(completeButton);
            }
            else if (viewModel.TransactionType == "R")
            {
                ToolbarItem printButton = new ToolbarItem()
                {
                    Text = "Print Return",
                    IconImageSource = ImageSource.FromFile("edit_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Command = viewModel.PrintCommand,
                    Priority = 0
                };

                printButton.Clicked += Print_Clicked;


                ToolbarItem completeButton = new ToolbarItem()
                {
                    Text = "Exit Return",
                    IconImageSource = ImageSource.FromFile("arrow_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1
                };

                completeButton.Clicked += Complete_Clicked;

                this.ToolbarItems.Add(printButton);
                this.ToolbarItems.Add(completeButton);
            }
            else
            {
                ToolbarItem printButton = new ToolbarItem()
                {
                    Text = "Print Order",
                    IconImageSource = ImageSource.FromFile("example_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Command = viewModel.PrintCommand,
                    Priority = 0
                };

                printButton.Clicked += Print_Clicked;

                ToolbarItem pickButton = new ToolbarItem()
                {
                    Text = "Pick Order",
                    IconImageSource = ImageSource.FromFile("example_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Command = viewModel.PickCommand,
                    Priority = 1
                };



                ToolbarItem completeButton = new ToolbarItem()
                {
                    Text = "Exit Order",
                    IconImageSource = ImageSource.FromFile("example_icon.png"),
                    Order = ToolbarItemOrder.Primary,
                    Priority = 2
                };

                completeButton.Clicked += Complete_Clicked;

                this.ToolbarItems.Add(printButton);
                this.ToolbarItems.Add(pickButton);
                this.ToolbarItems.Add(completeButton);

            }
        }

        /// <summary>
        /// Runs each time the page appears. It reapplies the default sort from stored settings,
        /// which replaces any sort chosen earlier from the popup.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Locks the Shell flyout while reviewing. OnDisappearing turns it back on.
            Xamarin.Forms.Shell.Current.FlyoutBehavior = FlyoutBehavior.Disabled;
            string sortProperty = "";
            // Reads the first control data record, so at least one record must exist or indexing
            // [0] fails.
            string sortStyle = (await App.ItemRepo.GetControlData())[0].SortStyle;
            // "Line #" and "L" sort by LineNum. Every other value, including "Item Code", "I",
            // "Description" and unknown text, sorts by ItemDisplay.
            if (sortStyle == "Item Code")    
            {
                sortProperty = "ItemDisplay";
            }
            else if (sortStyle == "I")
            {
                sortProperty = "ItemDisplay";
            }
            else if (sortStyle == "Description")    
            {
                sortProperty = "ItemDisplay";
            }
            else if (sortStyle == "Line #")    
            {
                // Line number order keeps lines in the sequence they were entered.
                sortProperty = "LineNum";
            }
            else if (sortStyle == "L")   
            {
                sortProperty = "LineNum";
            }
            else
            {
                // A missing or unrecognised style falls back to sorting by item.
                sortProperty = "ItemDisplay";
            }

            // The direction is always ascending on appearing.
            Sort(sortProperty, "asc");
            
        }

        /// <summary>
        /// Restores the flyout that OnAppearing disabled, so the rest of the app can use it again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Xamarin.Forms.Shell.Current.FlyoutBehavior = FlyoutBehavior.Flyout;
        }

        /// <summary>
        /// Opens the header editor for the same transaction, using the id held by the view model.
        /// </summary>
        async void EditHdr_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new NewTransactionPage(viewModel.slshdrId));
        }

        /// <summary>
        /// Returns to line entry through MoveBack.
        /// </summary>
        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            MoveBack();
        }

        /// <summary>
        /// Finishes the transaction through the shared line view model.
        /// </summary>
        void Complete_Clicked(System.Object sender, System.EventArgs e)
        {
            lineItemViewModel.Complete();
        }

        void Print_Clicked(System.Object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Opens the tapped line for editing. Before navigating, it copies the line's sale or
        /// non-sale kind into the shared view model.
        /// </summary>
        async void listView_ItemTapped(System.Object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var lineItem = e.ItemData as SlsLin;

            if (lineItem != null)
            {
                // LineType 0 marks a sale line (LineType false, bSale true). Any other value marks
                // the opposite, so LineType 2 is treated like 1.
                if (lineItem.LineType == 0)
                {
                    lineItemViewModel.LineType = false;
                    lineItemViewModel.bSale = true;
                }
                else
                {
                    lineItemViewModel.LineType = true;
                    lineItemViewModel.bSale = false;
                }

                
                // Looks up the line's item by code and takes the first match, so the item code
                // must exist in the repository.
                Items item = (await App.ItemRepo.GetItemByItemCodeAsync(lineItem.ItemCode))[0];

                // Returns and LineType 1 lines also pass the currently selected reason. All other
                // lines open with the shorter overload.
                if (viewModel.TransactionType == "R" || lineItem.LineType == 1)
                {
                    await Navigation.PushAsync(new LineItemPage(Convert.ToInt32(thisSlshdrId), lineItem.SlsLinId, item, isPicking, lineItemViewModel.SelectedReason));
                }
                else
                    await Navigation.PushAsync(new LineItemPage(Convert.ToInt32(thisSlshdrId), lineItem.SlsLinId, item, isPicking));
            }
        }

        /// <summary>
        /// Deletes one line after a swipe, once the user confirms.
        /// </summary>
        async void listView_SwipeEnded(System.Object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            var line = e.ItemData as SlsLin;
            // The prompt uses option 2 and returns true only on confirmation. line is dereferenced
            // here, so ItemData must be an SlsLin.
            if(await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Confirmation", "Are you sure you want to delete " + line.ItemDisplay, 2))
            {
                // A result above zero counts as success. The refresh then uses the line's own
                // header id.
                if(await lineItemViewModel.DeleteItem(line) > 0)
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Item " + line.ItemDisplay + " was deleted.", ErrorOptions.TEXT);
                    viewModel.UpdateTransaction(line.SlsHdrId);
                }
                else
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error processing your request.", ErrorOptions.TEXT);
                }
            }
            else
            {
                // Refreshes even when the user declines, using the page's header id.
                viewModel.UpdateTransaction(thisSlshdrId);
            }
        }

        /// <summary>
        /// Shows the bulk delete button only while at least one row is selected in the list for the
        /// current transaction type.
        /// </summary>
        private void SfListView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            // "O" orders use ordersListView. Every other type uses listView.
            if (viewModel.TransactionType != "O")
            {
                if (listView.SelectedItems.Count > 0)
                    btnDelete.IsVisible = true;
                else
                    btnDelete.IsVisible = false;
            }
            else
            {
                if (ordersListView.SelectedItems.Count > 0)
                    btnDelete.IsVisible = true;
                else
                    btnDelete.IsVisible = false;
            }
        }

        /// <summary>
        /// Deletes every selected line in the active list after one confirmation. The outcome
        /// reported is the return value of the last DeleteItem call.
        /// </summary>
        private async void btnDelete_Clicked(object sender, EventArgs e)
        {
            // Same confirmation style as the swipe delete, with option 2 returning true when
            // confirmed.
            if (await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Confirmation", "Are you sure you want delete selected item(s)?", 2))
            {
                int result = 0;
                // Uses the same "O" test as SfListView_SelectionChanged, so the deleted rows come
                // from the list whose selection showed the button.
                if (viewModel.TransactionType != "O")
                {
                    for (int i = 0; i < listView.SelectedItems.Count; i++)
                    {
                        SlsLin line = listView.SelectedItems[i] as SlsLin;
                        result = await lineItemViewModel.DeleteItem(line);
                    }
                }
                else
                {
                    for (int i = 0; i < ordersListView.SelectedItems.Count; i++)
                    {
                        SlsLin line = ordersListView.SelectedItems[i] as SlsLin;
                        result = await lineItemViewModel.DeleteItem(line);
                    }
                }

                // result still holds 0 when nothing was selected, so that case reports the error
                // message.
                if (result > 0)
                {
                    if (viewModel.TransactionType != "O")
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", listView.SelectedItems.Count + " item(s) were deleted.", ErrorOptions.TEXT);
                    else
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", ordersListView.SelectedItems.Count + " item(s) were deleted.", ErrorOptions.TEXT);
                    viewModel.UpdateTransaction(thisSlshdrId);
                }
                else
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error processing your request.", ErrorOptions.TEXT);
                }
                // Hidden after any confirmed attempt, whether it succeeded or failed. It is left
                // as it was when the user cancels.
                btnDelete.IsVisible = false;
            }
        }
        #region SortList

        /// <summary>
        /// Holds two sortable property names of the line items, ItemDisplay and ExtPrice, as an
        /// observable list.
        /// </summary>
        public class SortBy
        {
            private ObservableCollection<String> _sort;
            public ObservableCollection<String> Sort
            {
                get { return _sort; }
                set { _sort = value; }
            }

            public SortBy()
            {
                Sort = new ObservableCollection<string>();
                Sort.Add("ItemDisplay");
                Sort.Add("ExtPrice");
            }
        }

        /// <summary>
        /// Opens the sort popup with this page, giving the popup access to Sort and the saved
        /// fields.
        /// </summary>
        private async void Sort_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new PopupViews.SortPopup(this));
        }

        /// <summary>
        /// Replaces the active list's sort with a single descriptor. A direction of "asc" sorts
        /// ascending, and any other string sorts descending.
        /// </summary>
        public void Sort(string sortBy, string direction)
        {
            // Saved before the list is touched, so the fields always show the last request even if
            // sorting then throws.
            saveSort = sortBy;
            saveDirection = direction;

            //Clear the existing sort order.
            if(viewModel.TransactionType == "I" || viewModel.TransactionType == "R")
            {
                // Clearing first leaves exactly one descriptor, so repeated calls never stack
                // secondary sorts.
                listView.DataSource.SortDescriptors.Clear();

                // For example, Sort("LineNum", "desc") takes the else branch and lists the highest
                // line numbers first.
                if (direction == "asc")
                {
                    listView.DataSource.SortDescriptors.Add(new SortDescriptor
                    {
                        PropertyName = sortBy,
                        Direction = ListSortDirection.Ascending
                    });
                }
                else
                {
                    listView.DataSource.SortDescriptors.Add(new SortDescriptor
                    {
                        PropertyName = sortBy,
                        Direction = ListSortDirection.Descending
                    });
                }
            }
            else
            {
                // Types other than "I" and "R", including "O", sort ordersListView. This differs
                // from the selection test, which sends every type except "O" to listView.
                ordersListView.DataSource.SortDescriptors.Clear();

                if (direction == "asc")
                {
                    ordersListView.DataSource.SortDescriptors.Add(new SortDescriptor
                    {
                        PropertyName = sortBy,
                        Direction = ListSortDirection.Ascending
                    });
                }
                else
                {
                    ordersListView.DataSource.SortDescriptors.Add(new SortDescriptor
                    {
                        PropertyName = sortBy,
                        Direction = ListSortDirection.Descending
                    });
                }
            }
        }

        #endregion

        /// <summary>
        /// Goes back to line entry by pushing a new LineItemPage without animation, rather than
        /// popping this page off the stack.
        /// </summary>
        public async void MoveBack()
        {
            // Returns reopen line entry with the selected reason. Other types carry the picking
            // mode instead.
            if (viewModel.TransactionType == "R")
            {
                await Navigation.PushAsync(new LineItemPage(Convert.ToInt32(thisSlshdrId), lineItemViewModel.SelectedReason), false);
            }
            else
                await Navigation.PushAsync(new LineItemPage(Convert.ToInt32(thisSlshdrId), isPicking), false);
        }
    }
}
