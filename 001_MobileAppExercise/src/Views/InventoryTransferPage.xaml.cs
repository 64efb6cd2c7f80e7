/*
 * Code-behind for an inventory transfer entry page that keeps the entry controls and a Zebra-style
 * barcode scanner in step with an InventoryTransfersViewModel, which it builds with itself as the
 * IInventoryEntryPage. Typed text in entryItem filters lvItems and decides when that list shows,
 * and Completed resolves the text to exactly one item. Scans are handed to the view model, and the
 * view model and popups call back into the focus and navigation methods. The scanner is hooked up
 * on OnAppearing and released on OnDisappearing, so each visit subscribes once.
 */
namespace MobileAppExercise.Views
{
    using FreshMvvm;
    using MobileAppExercise.Models;
    using MobileAppExercise.ViewModels;
    using MobileAppExercise.PopupViews;
    using Rg.Plugins.Popup.Services;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryTransferPage : ContentPage, IInventoryEntryPage
    {
        private InventoryTransfersViewModel viewModel;
        /// <summary>
        /// True only when built with an existing line to edit; it stops the item search from
        /// reacting to text and moves first focus to the case quantity.
        /// </summary>
        private bool editing;
        /// <summary>
        /// Last text read from entryItem, kept apart from the control because entry_Focused may cut
        /// the visible text to 30 characters.
        /// </summary>
        private string fullItem = "";
        private IScanner scanner;
        private string selectedItemCode;
        private string selectedItemDesc;


        public InventoryTransferPage()
        {
            InitializeComponent();
            
            // Init awaits a delay first, so the editing flag set on the next line is already in
            // place when Init checks it.
            Init();
            editing = false;
            BindingContext = viewModel = new InventoryTransfersViewModel(this);
        }

        public InventoryTransferPage(string trxDate, string type, int invoiceRef)
        {
            InitializeComponent();

            Init();
            editing = false;
            BindingContext = viewModel = new InventoryTransfersViewModel(this);
        }

        public InventoryTransferPage(string trxDate, string type, int invoiceRef, InvTrxDisplay invItem, Items editingItem)
        {
            InitializeComponent();

            Init();
            editing = true;
            BindingContext = viewModel = new InventoryTransfersViewModel(this, trxDate, type, invoiceRef, invItem, editingItem);   
        }

        #region Events

        private void ScannedDataCollected(object sender, StatusEventArgs a_status)
        {
            // Raw scan data goes straight to the view model, which handles the lookup.
            viewModel.ScanBarcode(a_status.Data);
        }

        void ScannedStatusChanged(object sender, string a_message)
        {
        }

        protected override void OnAppearing()
        {
            // The scanner is resolved on each appearance, then enabled and subscribed; UPC-E0 and
            // UPC-E1 symbologies are switched off for this page.
            scanner = FreshIOC.Container.Resolve<IScanner>();
            scanner.Enable();
            scanner.OnScanDataCollected += ScannedDataCollected;
            scanner.OnStatusChanged += ScannedStatusChanged;
            ZebraScannerConfig a_config = new ZebraScannerConfig();
            a_config.IsUPCE0 = false;
            a_config.IsUPCE1 = false;
            scanner.SetConfig(a_config);
        }

        protected override void OnDisappearing()
        {
            // Mirrors OnAppearing: disables the scanner and removes both handlers so a later visit
            // does not add a second subscription.
            scanner = FreshIOC.Container.Resolve<IScanner>();
            if (scanner != null)
            {
                scanner.Disable();
                scanner.OnScanDataCollected -= ScannedDataCollected;
                scanner.OnStatusChanged -= ScannedStatusChanged;
            }

            base.OnDisappearing();
        }
        #endregion

        private async void Init()
        {
            // The half-second wait lets the page finish loading before a control takes focus.
            await Task.Delay(500);

            if (editing == true)
                entryCaseQty.Focus();
            else
                entryItem.Focus();

        }

        public async void MoveBack()
        {
            bool isBackAllowed = true;
            // A non-null SelectItem counts as an unsaved line, so the user must confirm before
            // leaving; the leading // in the route makes it an absolute Shell navigation.
            if (viewModel.SelectItem != null)
            {
                isBackAllowed = await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "Unsaved item.\n\nAre you sure you want to go back?", 2);
            }
            if (isBackAllowed)
                await Shell.Current.GoToAsync($"//InventoryLandingPage");
        }

        public async void MoveToReview()
        {
            await Navigation.PushAsync(new InventoryPage(true));
        }

        private async void InventoryTransactionType_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new InventoryTransfersTypePopup(this, viewModel), true);
        }

        private void ClearEntryItem_Clicked(object sender, EventArgs e)
        {
            // Clearing the list selection raises Item_Selected with null, which that handler
            // ignores.
            lvItems.SelectedItem = null;
            entryItem.Focus();
        }

        private void entryItem_TextChanged(object sender, TextChangedEventArgs e)
        {
            fullItem = entryItem.Text;
            Items selectItem = new Items();
            if (viewModel.Items.Where(x => x.Description.ToLower().Equals(fullItem.ToLower()) || x.ItemCode.ToString().ToLower().Equals(fullItem.ToLower())).ToList().Count == 1)
                selectItem = viewModel.Items.Where(x => x.Description.ToLower().Equals(fullItem.ToLower()) || x.ItemCode.ToString().ToLower().Equals(fullItem.ToLower())).ToList()[0];

            if (!editing)
            {
                if (!string.IsNullOrEmpty(entryItem.Text))
                {
                    viewModel.LineItemVisible = true;
                    // The suggestion list is refiltered by substring on description or item code
                    // only when the text is not an exact case-insensitive match for a single item,
                    // so an exact match leaves the current list in place.
                    if (viewModel.Items.Where(x => x.Description.ToLower().Equals(e.NewTextValue.ToLower()) || x.ItemCode.ToString().ToLower().Equals(e.NewTextValue.ToLower())).ToList().Count != 1)
                        lvItems.ItemsSource = viewModel.Items.Where(x => x.Description.ToLower().Contains(e.NewTextValue.ToLower()) || x.ItemCode.ToString().ToLower().Contains(e.NewTextValue.ToLower()));

                    var lineDesc = "";
                    if (viewModel.SelectItem != null)
                        lineDesc = viewModel.SelectItem.ItemCode + ": " + viewModel.SelectItem.Description;

                    // The list is hidden once the text shows the chosen item, either as the full
                    // "code: description" or as its first 30 characters, the form entry_Focused
                    // leaves behind; e.g. a 40-character line shown as its first 30 characters
                    // still hides the list.
                    if (viewModel.SelectItem != null && fullItem == viewModel.SelectItem.ItemCode + ": " + viewModel.SelectItem.Description)
                    {
                        viewModel.LineItemVisible = false;
                    }
                    else if (lineDesc.Length >= 30 && viewModel.SelectItem != null && fullItem == lineDesc.Substring(0, 30))
                    {
                        viewModel.LineItemVisible = false;
                    }
                }
                else
                {
                    // Empty text hides the list and resets its source to every item.
                    viewModel.LineItemVisible = false;
                    lvItems.ItemsSource = viewModel.Items;
                }
            }
        }

        private async void entryItem_Completed(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(entryItem.Text))
            {
                // Completing the entry selects an item only when exactly one item's description or
                // code equals the text, ignoring case; zero or several matches give the "No item
                // found." alert.
                if (viewModel.Items.Where(x => x.Description.ToLower().Equals(fullItem.ToLower()) || x.ItemCode.ToString().ToLower().Equals(fullItem.ToLower())).ToList().Count == 1)
                {
                    viewModel.SelectItem = viewModel.Items.Where(x => x.Description.ToLower().Equals(fullItem.ToLower()) || x.ItemCode.ToString().ToLower().Equals(fullItem.ToLower())).ToList()[0];

                    if (viewModel.SelectItem != null)
                    {
                        // The list is hidden only when the repository returns truck data for the
                        // item, and weight is left out of the tab order for catch type "S".
                        if ((await App.ItemRepo.GetTruckItemData(viewModel.SelectItem.ItemId)).Count > 0)
                        {
                            viewModel.LineItemVisible = false;
                            if (viewModel.SelectItem.Catch == "S")
                            {
                                entryWeight.IsTabStop = false;
                            }
                            else
                            {
                                entryWeight.IsTabStop = true;
                            }
                        }
                    }
                }
                else
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "No item found.", ErrorOptions.TEXT);
                    entryItem.Focus();
                    viewModel.LineItemVisible = false;
                }
            }
            else
            {


                // Completing with an empty entry opens the item picker popup instead.
                entryItem.Focus();
                await PopupNavigation.Instance.PushAsync(new ItemsPopupView(viewModel, this), true);
            }
        }

        private void Item_Selected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Items;

            // A null or non-Items selection, such as the reset from ClearEntryItem_Clicked, leaves
            // the stored code and description unchanged.
            if (item == null)
            {
                return;
            }

            selectedItemCode = item.ItemCode;
            selectedItemDesc = item.Description;
        }

        public void EntryFocus()
        {
            entryItem.Focus();
        }

        public void CaseFocus()
        {
            entryCaseQty.Focus();
        }

        public void SetFocus()
        {
            // Catch type "C" sends focus to the weight entry, while every other type goes to the
            // case quantity; nothing moves when no item is selected.
            if (viewModel.SelectItem != null)
            {
                if (viewModel.SelectItem.Catch == "C")
                {
                    entryWeight.Focus();
                }
                else
                {
                    entryCaseQty.Focus();
                }
            }
        }

        private void entry_Focused(object sender, FocusEventArgs e)
        {
            // prevent partial select of entryItem
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                // The body is queued on the main thread so the select-all runs after the control
                // has taken focus. The whole item text is stored in fullItem before the visible
                // text is cut to 30 characters.
                if (sender == entryItem && entryItem.Text != null)
                {
                    fullItem = entryItem.Text;
                    if(fullItem.Length >= 30)
                        entryItem.Text = entryItem.Text.Substring(0, 30);
                    entryItem.CursorPosition = 0;
                    entryItem.SelectionLength = entryItem.Text.Length;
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
                    // The weight and cost blocks catch any exception from setting the selection,
                    // so a failure there does not leave the queued action.
                    try
                    {
                        entryWeight.CursorPosition = 0;
                        entryWeight.SelectionLength = entryWeight.Text.Length;
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else if (sender == entryCost)
                {
                    try
                    {
                        entryCost.CursorPosition = 0;
                        entryCost.SelectionLength = entryCost.Text.Length;
                    }
                    catch (Exception ex)
                    {
                    }
                }
            });
        }

        private void Input_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An emptied field becomes "0", which parses as an integer, so a handler run caused by
            // that assignment returns with no change.
            if (e.NewTextValue == "")
            {
                ((Entry)sender).Text = "0";
                return;
            }
            int i;
            // Anything that is not a whole number reverts to the previous text, e.g. typing "12a"
            // returns the field to "12".
            if (!int.TryParse(e.NewTextValue, out i))
            {
                ((Entry)sender).Text = e.OldTextValue;
            }
        }

        private void Decimal_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;

            if (String.IsNullOrEmpty(e.NewTextValue)) return;

            // Digits after the first "." beyond two are cut off: "3.14159" has its point at index
            // 1 and 5 digits after it, so it becomes the first 4 characters, "3.14".
            if (e.NewTextValue.Contains(".") && e.NewTextValue.Length - 1 - e.NewTextValue.IndexOf(".") > 2)
            {
                string str = e.NewTextValue.Substring(0, e.NewTextValue.IndexOf(".") + 2 + 1);
                entry.Text = str;
                entry.SelectionLength = str.Length;
            }
        }
    }
}
