/*
 * Runs the line-item entry screen for one transaction header id, in sale or return mode, for a new
 * line or for editing an existing item. Each constructor builds a LineItemViewModel, makes it the
 * BindingContext, gives it a reference back to this page and mirrors the sale/return flag into it.
 * SetToolBar then builds the secondary toolbar from the view model's TransactionType. OnAppearing
 * sets up templates, keyboard tracking, the barcode scanner (only for "I" and "R") and initial
 * focus, and OnDisappearing undoes the scanner and keyboard hooks. Scans are debounced before
 * reaching viewModel.ScanBarcode, and the page exposes public focus and navigation helpers such as
 * CsQtyFocus, Pick and Close to code holding that reference.
 */
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Services;
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LineItemPage : ContentPage
    {

        /// <summary>
        /// The view model is also the page's BindingContext, and each constructor creates a fresh
        /// one for the given header id.
        /// </summary>
        public LineItemViewModel viewModel;
        /// <summary>
        /// Set only by the return constructors; OnAppearing copies its Description into the view
        /// model when no item is selected yet.
        /// </summary>
        public Reason reason;
        int slshdrId;
        /// <summary>
        /// True only when a constructor received an item to edit. While true, OnAppearing focuses a
        /// quantity entry instead of the item search, and entryItem_TextChanged skips list
        /// filtering; OnAppearing clears it at its end.
        /// </summary>
        bool editing = false;

        public int iCasePickQty = 0;
        public int iPickQty = 0;

        // debounce
        private CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Debounce window in milliseconds. Each scan cancels the pending delay, so if scans arrive
        /// at 0 ms and 60 ms, the first is cancelled and only the second reaches ScanBarcode, at
        /// about 160 ms.
        /// </summary>
        const int DEBOUNCE_TIME = 100;

        /// <summary>
        /// Mirrors viewModel.bSale: true for a sale line, false for a return. SwitchType_Clicked
        /// flips it, and OnAppearing treats false like a return transaction.
        /// </summary>
        public bool bSale = true;
        Items editingItem;

        /// <summary>
        /// Resolved from the FreshIOC container in OnAppearing for "I" and "R" transactions, and
        /// resolved again in OnDisappearing.
        /// </summary>
        public IScanner scanner;

        private int rowIndex;

        /// <summary>
        /// New sale line, not picking. btnType keeps whatever text and colour the XAML gave it,
        /// since only the other constructors set them.
        /// </summary>
        public LineItemPage(int slshdrId)
        {
            InitializeComponent();

            this.slshdrId = slshdrId;
            // The view model must exist before SetToolBar runs, because SetToolBar reads its
            // TransactionType, OrderView and commands.
            BindingContext = viewModel = new LineItemViewModel(slshdrId, false);

            viewModel.SlshdrId = slshdrId;
            viewModel.lineItemPage = this;
            viewModel.bSale = true;
            viewModel.LineType = false ;
            btnType.IsTabStop = false;
            SetToolBar();
        }

        /// <summary>
        /// New return line. LineType is set true whenever bSale is false, and the pairing is kept
        /// in SwitchType_Clicked as well.
        /// </summary>
        public LineItemPage(int slshdrId, Reason reason)
        {
            InitializeComponent();

            this.slshdrId = slshdrId;
            this.reason = reason;

            btnType.Text = "RETURN";
            btnType.TextColor = Color.Red;
            bSale = false;
            BindingContext = viewModel = new LineItemViewModel(slshdrId, false);

            viewModel.SlshdrId = slshdrId;
            viewModel.lineItemPage = this;
            viewModel.bSale = false;
            viewModel.LineType = true;
            btnType.IsTabStop = false;
            SetToolBar();
        }

        /// <summary>
        /// New sale line. pickingOrder goes to the view model; Pick() opens this overload with
        /// true.
        /// </summary>
        public LineItemPage(int slshdrId, bool pickingOrder)
        {
            InitializeComponent();

            this.slshdrId = slshdrId;
         
            btnType.Text = "SALE";
            btnType.TextColor = Color.Green;
            bSale = true;
            BindingContext = viewModel = new LineItemViewModel(slshdrId, pickingOrder);
         
            viewModel.SlshdrId = slshdrId;
            viewModel.lineItemPage = this;
            viewModel.bSale = true;
            viewModel.LineType = false;
            btnType.IsTabStop = false;
            SetToolBar();
        }

        /// <summary>
        /// Edits an existing sale line. The trailing true passed to the view model is the sale
        /// counterpart of the false in the return overload below.
        /// </summary>
        public LineItemPage(int slshdrId, int slslinId, Items editingItem, bool pickingOrder)
        {
            InitializeComponent();
            
            this.editingItem = editingItem;
            this.editing = true;

            this.slshdrId = slshdrId;

            btnType.Text = "SALE";
            btnType.TextColor = Color.Green;
            bSale = true;
            BindingContext = viewModel = new LineItemViewModel(slshdrId, slslinId, editingItem, pickingOrder, true);

            viewModel.SlshdrId = slshdrId;
            // Because SelectItem is already set, OnAppearing skips copying a reason and focuses by
            // the item's default type.
            viewModel.SelectItem = editingItem;
            viewModel.lineItemPage = this;
            viewModel.bSale = true;
            viewModel.LineType = false;
            btnType.IsTabStop = false;
            SetToolBar();
        }

        public LineItemPage(int slshdrId, int slslinId, Items editingItem, bool pickingOrder, Reason reason)
        {
            InitializeComponent();

            this.editingItem = editingItem;
            this.editing = true;

            this.slshdrId = slshdrId;
            this.reason = reason;

            btnType.Text = "RETURN";
            btnType.TextColor = Color.Red;
            bSale = false;
            // Edits a return line; the final false tells the view model this is not a sale.
            BindingContext = viewModel = new LineItemViewModel(slshdrId, slslinId, editingItem, pickingOrder, false);

            viewModel.SlshdrId = slshdrId;
            // With SelectItem set here, the reason check in OnAppearing is skipped, so the reason
            // passed in is not copied into the view model for this edit path.
            viewModel.SelectItem = editingItem;
            viewModel.lineItemPage = this;
            viewModel.bSale = false;
            viewModel.LineType = true;
            btnType.IsTabStop = false;
            SetToolBar();
        }

        /// <summary>
        /// Adds items to ToolbarItems without clearing it first, so each call appends; it runs
        /// once, at the end of a constructor.
        /// </summary>
        public void SetToolBar()
        {
            //View Review toolbar item
            var reviewItem = new ToolbarItem
            {
                Text = "Review Invoice",
                IconImageSource = ImageSource.FromFile("arrow_icon.png"),
                Order = ToolbarItemOrder.Secondary,
                Priority = 0
            };

            reviewItem.Clicked += Review_Clicked;

            //Print Item
            var printItem = new ToolbarItem
            {
                Text = "Print Invoice",
                IconImageSource = ImageSource.FromFile("edit_icon.png"),
                Order = ToolbarItemOrder.Secondary,
                Command = viewModel.PrintCommand,
                Priority = 1
            };

            var submitItem = new ToolbarItem
            {
                Text = "Exit Invoice",
                IconImageSource = ImageSource.FromFile("arrow_icon.png"),
                Order = ToolbarItemOrder.Secondary,
                Command = viewModel.CompleteCommand,
                Priority = 2
            };

            // "I" gets three invoice items and "R" gets three return-labelled items. Any other
            // type, including null, gets five order items with the view toggle first.
            if (viewModel.TransactionType == "I")
            {
                ToolbarItems.Add(reviewItem);
                ToolbarItems.Add(printItem);
                ToolbarItems.Add(submitItem);
            }
            else if (viewModel.TransactionType == "R")
            {
                // Fresh instances replace the invoice-labelled ones built above; those earlier
                // instances are never added.
                reviewItem = new ToolbarItem
                {
                    Text = "Review Return",
                    IconImageSource = ImageSource.FromFile("arrow_icon.png"),
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 0
                };

                reviewItem.Clicked += Review_Clicked;

                printItem = new ToolbarItem
                {
                    Text = "Print Return",
                    IconImageSource = ImageSource.FromFile("edit_icon.png"),
                    Order = ToolbarItemOrder.Secondary,
                    Command = viewModel.PrintCommand,
                    Priority = 1
                };

                submitItem = new ToolbarItem
                {
                    Text = "Exit Return",
                    IconImageSource = ImageSource.FromFile("arrow_icon.png"),
                    Order = ToolbarItemOrder.Secondary,
                    Command = viewModel.CompleteCommand,
                    Priority = 2
                };

                ToolbarItems.Add(reviewItem);
                ToolbarItems.Add(printItem);
                ToolbarItems.Add(submitItem);
            }
            else
            {
                string orderText;

                // The label names the view to switch to: when the current view is ITEM the item
                // offers "Grid View", otherwise "Item View".
                if (viewModel.OrderView == "ITEM")
                {
                    orderText = "Grid View";
                }
                else
                {
                    orderText = "Item View";
                }

                var orderViewItem = new ToolbarItem
                {
                    Text = orderText,
                    Order = ToolbarItemOrder.Secondary,
                    Command = viewModel.OrderViewCommand,
                    Priority = 0
                };

                var reviewOrderItem = new ToolbarItem
                {
                    Text = "Review Order",
                    IconImageSource = ImageSource.FromFile("arrow_icon.png"),
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 1
                };

                reviewOrderItem.Clicked += Review_Clicked;

                //Print Item
                var orderPrintItem = new ToolbarItem
                {
                    Text = "Print Order",
                    IconImageSource = ImageSource.FromFile("example_icon.png"),
                    Order = ToolbarItemOrder.Secondary,
                    Command = viewModel.PrintCommand,
                    Priority = 2
                };

                //Pick Order
                var orderPickItem = new ToolbarItem
                {
                    Text = "Pick Order",
                    IconImageSource = ImageSource.FromFile("example_icon.png"),
                    Order = ToolbarItemOrder.Secondary,
                    Command = viewModel.PickCommand,
                    Priority = 3
                };

                var exitOrderItem = new ToolbarItem
                {
                    Text = "Exit Order",
                    IconImageSource = ImageSource.FromFile("example_icon.png"),
                    Order = ToolbarItemOrder.Secondary,
                    Command = viewModel.CompleteCommand,
                    Priority = 4                    
                };
                
                // Added first so SwitchOrderView can reach it as ToolbarItems[0].
                ToolbarItems.Add(orderViewItem);
                ToolbarItems.Add(reviewOrderItem);
                ToolbarItems.Add(orderPrintItem);
                ToolbarItems.Add(orderPickItem);
                ToolbarItems.Add(exitOrderItem);
            }
        }

        /// <summary>
        /// Relabels ToolbarItems[0] from the current OrderView. Index 0 is the view toggle only
        /// when SetToolBar took its order branch; in the "I" and "R" branches it is the review
        /// item.
        /// </summary>
        public void SwitchOrderView()
        {
            if(viewModel.OrderView == "ITEM")
            {
                ToolbarItems[0].Text = "Grid View";
            }
            else
            {
                ToolbarItems[0].Text = "Item View";
            }
        }

        /// <summary>
        /// Handles scanner data on an async void event: cancel any pending scan, start a new token,
        /// wait DEBOUNCE_TIME, then hand the raw data to the view model.
        /// </summary>
        private async void ScannedDataCollected(Object sender, StatusEventArgs a_status)
        {
            _cts.Cancel();
            // Create a new Token for the next operation
            _cts = new CancellationTokenSource();
            try
            {
                // If a newer scan cancels this token during the delay, Task.Delay throws
                // TaskCanceledException. The empty catch drops the superseded scan.
                await Task.Delay(DEBOUNCE_TIME, _cts.Token);
                await viewModel.ScanBarcode(a_status.Data);
            }
            catch (TaskCanceledException)
            {
            }

        }

        private void ScannedStatusChanged(Object sender, string a_message)
        {
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Templates are rebuilt and reassigned on every appearance, not once per page.
            lvItems.ItemTemplate = CreateItemTemplate();
            ordQtyColumn.CellTemplate = CreateOrderQuantityTemplate();
            caseQtyColumn.CellTemplate = new DataTemplate(CreateCaseQtyCell);

            var keyboardService = DependencyService.Get<IKeyboardService>();
            if (keyboardService != null)
            {
                keyboardService.KeyboardHeightChanged += OnKeyboardHeightChanged;
                keyboardService.StartTracking();
            }
            // Awaited before the layout and scanner setup below; its result is not used here.
            await App.ItemRepo.GetAllSlsLin();

            // Order transactions push the quantity and weight entries to the right, use column
            // position 3 and hide totals. Every other type uses position 1 and shows totals.
            if (viewModel.TransactionType == "O")
            {
                entryCaseQty.HorizontalOptions = LayoutOptions.EndAndExpand;
                entryPcQty.HorizontalOptions = LayoutOptions.EndAndExpand;
                entryWeight.HorizontalOptions = LayoutOptions.EndAndExpand;

                viewModel.ColPosition = 3;
                viewModel.ShowTotals = false;
            }
            else
            {
                viewModel.ColPosition = 1;
                viewModel.ShowTotals = true;
            }

            if(viewModel.TransactionType == "R" || bSale == false)
            {
                try
                {
                    // Any exception from closing the top popup is swallowed, so the rest of
                    // OnAppearing still runs.
                    await PopupNavigation.Instance.PopAsync();
                }
                catch (Exception)
                {

                }

                // A reason is applied only for a new line; an item already selected by an edit
                // constructor keeps its own state.
                if (viewModel.SelectItem == null && reason != null)
                {
                    viewModel.SelectedReasonText = reason.Description;
                    viewModel.SelectedReason = reason;
                }
            }
            
            if(viewModel.TransactionType == "I" || 
                viewModel.TransactionType == "R")
            {
                // The scanner is enabled and hooked only for invoices and returns. UPC-E0 and
                // UPC-E1 are switched off in the configuration applied below.
                scanner = FreshMvvm.FreshIOC.Container.Resolve<IScanner>();
                scanner.Enable();
                scanner.OnScanDataCollected += ScannedDataCollected;
                scanner.OnStatusChanged += ScannedStatusChanged;

                //For specific ZEBRA barcode types
                ZebraScannerConfig config = new ZebraScannerConfig
                {
                    IsUPCE0 = false,
                    IsUPCE1 = false
                };

                scanner.SetConfig(config);
            }

            if (!editing)
            {
                // For a new line, focus goes to the item search after 400 ms. In edit mode the
                // item's default type is applied first so EntryFocus picks the case or piece
                // entry.
                await Task.Delay(400);
                entryItem.Focus();
            }
            else
            {
                viewModel.CheckDefType(editingItem.deftype);
                await Task.Delay(400);
                EntryFocus(editingItem.deftype);
            }

            // After the first appearance, later returns to this page (for example from ReviewPage)
            // behave as new entry: they focus the search box, and text changes filter the list.
            editing = false;
            // The Shell flyout stays disabled while this page is shown; OnDisappearing switches it
            // back to Flyout.
            Shell.Current.FlyoutBehavior = FlyoutBehavior.Disabled;
        }

        // This handles the keyboard appearance.
        void OnKeyboardHeightChanged(object sender, KeyboardInfo e)
        {
            // Find the actual height after display scale values.
            Device.BeginInvokeOnMainThread(() =>
            {
                // On tablets the grid frame gets 80% of the page height. On phones the keyboard
                // height is divided by screen density to get layout units, then 30 more are
                // removed, with a floor of 200. For example, page 700, keyboard 840 at density
                // 2.625 gives 320 units and a height of 350.
                var pageHeight = Application.Current.MainPage.Height;
                var isTablet = Device.Idiom == TargetIdiom.Tablet;

                if (e.IsVisible)
                {
                    if (isTablet)
                    {
                        gridFrame.HeightRequest = pageHeight * 0.8;
                    }
                    else
                    {
                        var density = (float)DeviceDisplay.MainDisplayInfo.Density;
                        var keyboardHeightRequest = e.KeyboardHeight / density;

                        var newHeight = pageHeight - keyboardHeightRequest - 30;
                        gridFrame.HeightRequest = Math.Max(newHeight, 200);
                    }
                }
                else
                {
                    // -1 is the Xamarin.Forms default HeightRequest, so the frame goes back to
                    // automatic sizing when the keyboard hides.
                    gridFrame.HeightRequest = -1;
                }
            });
        }

        protected override void OnDisappearing()
        {
            // Runs for every transaction type. Removing handlers that were never added does
            // nothing in C#, so this is harmless for "O" pages that never hooked the scanner.
            scanner = FreshMvvm.FreshIOC.Container.Resolve<IScanner>();
            if (scanner != null)
            {
                scanner.Disable();
                scanner.OnScanDataCollected -= ScannedDataCollected;
                scanner.OnStatusChanged -= ScannedStatusChanged;
            }

            // The keyboard handler is hooked again when the page appears.
            var keyboardService = DependencyService.Get<IKeyboardService>();
            if (keyboardService != null)
            {
                keyboardService.KeyboardHeightChanged -= OnKeyboardHeightChanged;
            }

            // Broadcasts "RefreshTransactions" with Application.Current as sender and an empty
            // payload for any subscriber.
            MessagingCenter.Send<object, String>(Application.Current, "RefreshTransactions", "");
            Shell.Current.FlyoutBehavior = FlyoutBehavior.Flyout;
            base.OnDisappearing();
        }

        public void SearchFocus()
        {
            entryItem.Focus();
        }

        public void SearchUnfocus()
        {
            entryItem.Unfocus();
        }

        /// <summary>
        /// These helpers wait 300 ms before focusing. They are async void, so callers cannot await
        /// the focus change.
        /// </summary>
        public async void CsQtyFocus()
        {
            await Task.Delay(300);
            this.entryCaseQty.Focus();
        }

        public async void PcQtyFocus()
        {
            await Task.Delay(300);
            this.entryPcQty.Focus();
        }

        public async void WgtFocus()
        {
            await Task.Delay(300);
            this.entryWeight.Focus();
        }

        //Event to select item from the list view
        private void Item_Selected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null selection arrives when the list's SelectedItem is reset to null, as the clear
            // handlers do, and is ignored.
            var item = e.SelectedItem as Items;
            if (item == null)
                return;

            selectedItemCode = item.ItemCode;
            selectedItemDesc = item.Description;

            // viewModel.SelectItem is read after SelectedItem(item), so the default type and focus
            // come from whatever that call left selected.
            viewModel.SelectedItem(item);
            viewModel.ItemDetailsVisible = false;

            viewModel.CheckDefType(viewModel.SelectItem.deftype);
            EntryFocus(viewModel.SelectItem.deftype);

        }

        string selectedItemCode = "";
        string selectedItemDesc = "";
        string fullItem = "";

        //Event to get search keyword and filter the ListView
        private void entryItem_TextChanged(object sender, TextChangedEventArgs e)
        {
            // When exactly one item's code matches the text case-insensitively, its default type
            // is applied. A selected item's type is applied after that, so the selected item wins.
            fullItem = entryItem.Text;
            Items searchedItem = new Items();

            if (fullItem != null)
            {
                if (viewModel.items.Where(x => x.ItemCode.ToString().ToLower().Equals(fullItem.ToLower())).ToList().Count == 1)
                {
                    searchedItem = viewModel.items.Where(x => x.ItemCode.ToString().ToLower().Equals(fullItem.ToLower())).ToList()[0];
                }

                if(searchedItem != null)
                {
                    viewModel.CheckDefType(searchedItem.deftype);
                }
                if(viewModel.SelectItem != null)
                {
                    viewModel.CheckDefType(viewModel.SelectItem.deftype);
                }
            }

            // In edit mode none of the filtering below runs.
            if (!editing)
            {
                if (!String.IsNullOrEmpty(entryItem.Text))
                {
                    viewModel.ItemDetailsVisible = true;
                    viewModel.LineItemVisible = true;

                    // The list is narrowed to codes containing the text only when there is not
                    // exactly one exact match; an exact match leaves the current ItemsSource as
                    // is.
                    if (viewModel.items.Where(x => x.ItemCode.ToString().ToLower().Equals(e.NewTextValue.ToLower())).ToList().Count != 1)
                    {
                        lvItems.ItemsSource =
                       from o in viewModel.items
                       where o.ItemCode.ToString().ToLower().Contains(e.NewTextValue.ToLower())
                       select o;
                    }

                    var lineDesc = "";
                    if (viewModel.SelectItem != null)
                    {
                        lineDesc = viewModel.SelectItem.ItemCode + ": " + viewModel.SelectItem.Description;
                    }

                    // Text equal to "code: description" of the selected item, or to its first 30
                    // characters (what entry_Focused truncates to), counts as showing the
                    // selection. For example, a 34-character description line cut to 30 still
                    // matches, and the line panel is hidden.
                    if (viewModel.SelectItem != null && fullItem == viewModel.SelectItem.ItemCode + ": " + viewModel.SelectItem.Description)
                    {
                        viewModel.LineItemVisible = false;
                        return;
                    }
                    else if (lineDesc.Length >= 30 && viewModel.SelectItem != null && fullItem == lineDesc.Substring(0, 30))
                    {
                        viewModel.LineItemVisible = false;
                        return;
                    }
                    else
                        return;
                }
                else
                {
                    // Empty text hides the line panel and restores the full item list.
                    viewModel.LineItemVisible = false;
                    lvItems.ItemsSource = viewModel.items;
                }
            }
            

        }

        private async void drpItems_Clicked(object sender, EventArgs e)
        {
            // Opens the item picker popup, passing both the shared view model and this page.
            await PopupNavigation.Instance.PushAsync(new ItemsPopupView(this.viewModel, this));
        }

        /// <summary>
        /// The price and cents-off entries join the tab order only while focused. Completing them,
        /// focusing the item search, clearing or switching type takes them out again.
        /// </summary>
        private void entry_Completed(object sender, EventArgs e)
        {
            if (sender == entryGrossPriceInput)
            {
                entryGrossPriceInput.IsTabStop = false;
            }
            else if (sender == entryCentsOff)
            {
                entryCentsOff.IsTabStop = false;
            }
        }

        /// <summary>
        /// Orders use the order-specific popup, and other types use the general one. Each gets a
        /// new LineViewItemsPopupViewModel over the shared view model, with the header id set
        /// before the push.
        /// </summary>
        private async void ReviewButton_Clicked(object sender, EventArgs e)
        {
            if (viewModel.TransactionType == "O")
            {
                LineViewItemsPopupViewModel lineViewItemsPopupViewModel = new LineViewItemsPopupViewModel(this.viewModel);
                LineViewItemsPopupViewOrder popupPage = new LineViewItemsPopupViewOrder(viewModel);

                lineViewItemsPopupViewModel.SlshdrId = slshdrId;

                popupPage.BindingContext = lineViewItemsPopupViewModel;
                await PopupNavigation.Instance.PushAsync(popupPage);
            } else
            {

                LineViewItemsPopupViewModel lineViewItemsPopupViewModel = new LineViewItemsPopupViewModel(this.viewModel);
                LineViewItemsPopupView popupPage = new LineViewItemsPopupView(viewModel);

                lineViewItemsPopupViewModel.SlshdrId = slshdrId;

                popupPage.BindingContext = lineViewItemsPopupViewModel;

                await PopupNavigation.Instance.PushAsync(popupPage);
            }
        }

        private void Clear_Clicked(object sender, EventArgs e)
        {
            // Resetting the selection raises Item_Selected with null, which that handler ignores.
            lvItems.SelectedItem = null;
            entryItem.Focus();
        }

        public void SetCursorPosition()
        {
            entryItem.CursorPosition = 0;
        }

        /// <summary>
        /// Runs on the main thread after the focus event. Each entry selects all of its text so
        /// typing overwrites it.
        /// </summary>
        void entry_Focused(object sender, FocusEventArgs e)
        {
            this.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                if (sender == entryItem)
                {
                    entryGrossPriceInput.IsTabStop = false;
                    entryCentsOff.IsTabStop = false;

                    // Outside picking, an item line of 30 or more characters is cut to 30 before
                    // selection. entryItem_TextChanged recognises that cut form as the selected
                    // item.
                    if (entryItem.Text != null && viewModel.Picking == false)
                    {
                        fullItem = entryItem.Text;

                        if (fullItem.Length >= 30)
                        {
                            entryItem.Text = entryItem.Text.Substring(0, 30);
                        }

                        entryItem.CursorPosition = 0;
                        entryItem.SelectionLength = entryItem.Text.Length;
                    }
                }

                if (sender == entryGrossPriceInput)
                {
                    entryGrossPriceInput.IsTabStop = true;
                    entryCentsOff.IsTabStop = true;

                    entryGrossPriceInput.CursorPosition = 0;
                    entryGrossPriceInput.SelectionLength = entryGrossPriceInput.Text.Length;
                }

                if (sender == entryCentsOff)
                {
                    entryCentsOff.IsTabStop = true;

                    entryCentsOff.CursorPosition = 0;
                    entryCentsOff.SelectionLength = entryCentsOff.Text.Length;
                }

                if (sender == entryCaseQty)
                {
                    entryCaseQty.CursorPosition = 0;
                    entryCaseQty.SelectionLength = entryCaseQty.Text.Length;
                }

                if (sender == entryPcQty)
                {
                    entryPcQty.CursorPosition = 0;
                    entryPcQty.SelectionLength = entryPcQty.Text.Length;
                }
                if (sender == entryWeight)
                {
                    // Any exception while selecting the weight text, such as when Text is null, is
                    // swallowed.
                    try
                    {
                        entryWeight.CursorPosition = 0;
                        entryWeight.SelectionLength = entryWeight.Text.Length;
                    }
                    catch
                    {
                    }
                }
            });
        }

        private async void search_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Moves focus to pieces only when the case entry is disabled; otherwise focus is left
        /// unchanged.
        /// </summary>
        public void EntryFocus()
        {
            if (entryCaseQty.IsEnabled == false)
            {
                entryPcQty.Focus();
            }
        }

        /// <summary>
        /// Default type "E" focuses pieces; any other value, including null, focuses the case
        /// quantity.
        /// </summary>
        public void EntryFocus(string deftype)
        {
            if (deftype == "E")
            {
                entryPcQty.Focus();
            } else
            {
                entryCaseQty.Focus();
            }
        }

        public void WeightFocus()
        {
            entryWeight.Focus();
        }

        private async void Review_Clicked(object sender, EventArgs e)
        {
            // Passes EditingTransaction as the last argument, whereas GoToReviewPage passes
            // UnderShippedItems.
            await Navigation.PushAsync(new ReviewPage(Convert.ToInt32(viewModel.SlshdrId), this.viewModel, viewModel.Picking, viewModel.EditingTransaction));
        }

        public async void GoToReviewPage()
        {
            await Navigation.PushAsync(new ReviewPage(Convert.ToInt32(viewModel.SlshdrId), viewModel, viewModel.Picking, viewModel.UnderShippedItems));
        }

        private void ClearEntryItem_Clicked(object sender, EventArgs e)
        {
            entryGrossPriceInput.IsTabStop = false;
            entryCentsOff.IsTabStop = false;

            lvItems.SelectedItem = null;

            entryItem.Focus();
        }

        /// <summary>
        /// Toggles between sale and return, keeping the button, bSale, viewModel.bSale and LineType
        /// in step. The reason row is shown only for returns.
        /// </summary>
        private void SwitchType_Clicked(object sender, EventArgs e)
        {
            if (bSale)
            {
                btnType.Text = "RETURN";
                btnType.TextColor = Color.Red;
                bSale = false;

                viewModel.bSale = false;
                viewModel.LineType = true;
            }
            else
            {
                btnType.Text = "SALE";
                btnType.TextColor = Color.Green;
                bSale = true;

                viewModel.bSale = true;
                viewModel.LineType = false;
            }

            viewModel.ReasonVisible = !bSale;

            entryGrossPriceInput.IsTabStop = false;
            entryCentsOff.IsTabStop = false;

            lvItems.SelectedItem = null;

            if(bSale == true)
            {
                entryItem.Focus();
            } else
            {
                // Switching to return opens the reason popup right away; null event args are
                // passed because Reason_Tapped does not read them.
                Reason_Tapped(this, null);
            }
        }

        public async void Pick()
        {
            // Opens a new picking-mode page for the same header on top of this one.
            await Navigation.PushAsync(new LineItemPage(slshdrId, true));
        }

        public async void Close()
        {
            // Closes the top popup, then navigates to the absolute TransactionsPage route.
            await PopupNavigation.Instance.PopAsync();
            await Shell.Current.GoToAsync("//TransactionsPage");
        }

        public async void GoHome()
        {
            await Shell.Current.GoToAsync("//TransactionsPage");
        }

        private async void Reason_Tapped(object sender, EventArgs e)
        {
            // After the reason popup push is awaited, focus returns to the selected item's
            // quantity entry.
            await PopupNavigation.Instance.PushAsync(new ReasonPopupView(viewModel));

            if (viewModel.SelectItem != null)
            {
                EntryFocus(viewModel.SelectItem.deftype);
            }
        }

        public async void MoveBack()
        {
            var answer = true;

            // Confirmation is asked only while an item is selected. With no selection, answer
            // stays true and navigation goes ahead.
            if(viewModel.SelectItem != null)
            {
                answer = await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "Unsaved item.\n\nAre you sure you want to go back?", 2);
            }

            if(answer == true)
            {
                // Pushes a NewTransactionPage for the header without animation rather than popping
                // this page.
                await Navigation.PushAsync(new NewTransactionPage(slshdrId), false);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // MoveBack is async void and not awaited. Returning true stops the default back
            // navigation, so leaving depends only on MoveBack.
            MoveBack();
            return true;
        }

        private void Input_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text becomes "0". Setting Text raises this handler again, and "0" parses, so
            // the cycle stops.
            if (e.NewTextValue == "")
            {
                ((Entry)sender).Text = "0";
                return;
            }

            // Any value that is not an int reverts to the previous text; for example, typing "12a"
            // after "12" leaves "12", and a lone "-" also reverts.
            if (!int.TryParse(e.NewTextValue, out int iValue))
            {
                ((Entry)sender).Text = e.OldTextValue;
            }
        }

        private void Double_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same guard for decimals: empty becomes "0.00", and "1.5.2" after "1.5" reverts to
            // "1.5".
            if (e.NewTextValue == "")
            {
                ((Entry)sender).Text = "0.00";
                return;
            }

            if (!double.TryParse(e.NewTextValue, out double iValue))
            {
                ((Entry)sender).Text = e.OldTextValue;
            }
        }

        private async void Category_Tapped(object sender, EventArgs e)
        {
            // Opens the category picker popup over the shared view model.
            await PopupNavigation.Instance.PushAsync(new CategorySelectionPopup(viewModel));
        }
    }
}
