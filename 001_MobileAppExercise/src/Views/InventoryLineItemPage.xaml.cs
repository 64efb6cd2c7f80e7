/*
 * A Xamarin.Forms page for entering or editing one inventory line item, connecting text entries,
 * an item list, popups and a hardware barcode scanner to an InventoryLineItemViewModel. The
 * constructor used sets the editing flag, which decides the first focused entry and whether typing
 * in the item entry filters the list. The scanner is subscribed while the page is shown and
 * unsubscribed when it disappears, and scanned data goes to the view model. Typed item text is
 * matched case-insensitively against description or item code. Numeric entries are constrained by
 * their TextChanged handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FreshMvvm;
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using MobileAppExercise.PopupViews;
using Rg.Plugins.Popup.Services;
using Plugin.Scanner;
using Xamarin.Essentials;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryLineItemPage : ContentPage, IInventoryEntryPage
    {
        InventoryLineItemViewModel viewModel;
        /// <summary>
        /// True only when built by the constructor that receives an item to edit. Read by Init and
        /// entryItem_TextChanged.
        /// </summary>
        private bool editing;

        /// <summary>
        /// Latest item entry text. entryItem_Completed matches against this value, not the entry
        /// directly.
        /// </summary>
        private string fullItem;
        private IScanner scanner;

        string selectedItemCode;
        string selectedItemDesc;

        public InventoryLineItemPage()
        {
            InitializeComponent();
            Init();
            fullItem = "";

            editing = false;
            BindingContext = viewModel = new InventoryLineItemViewModel(this);
        }

        /// <summary>
        /// Starts a new line item. The type string is mapped through TypeName, and the invoice
        /// reference is stored on the view model.
        /// </summary>
        public InventoryLineItemPage(string trxDate, string type, int invoiceRef)
        {
            InitializeComponent();
            Init();
            fullItem = "";

            editing = false;
           BindingContext = viewModel = new InventoryLineItemViewModel(this);
            viewModel.SelectedTransactionType = InventoryLineItemViewModel.TypeName(type);
            viewModel.invoiceRef = invoiceRef;
        }

        /// <summary>
        /// Editing mode: all values go to the view model's constructor, and typing in the item
        /// entry no longer filters the list.
        /// </summary>
        public InventoryLineItemPage(string trxDate, string type, int invoiceRef, InvTrxDisplay invItem, Items editingItem)
        {
            InitializeComponent();
            Init();
            fullItem = "";

            editing = true;
            BindingContext = viewModel = new InventoryLineItemViewModel(this, trxDate, type, invoiceRef, invItem, editingItem);
        }


        /// <summary>
        /// Each scan hands its raw data to the view model, which handles it as if the barcode had
        /// been entered.
        /// </summary>
        private void ScannedDataCollected(object sender, StatusEventArgs a_status)
        {
            viewModel.ScanBarcode(a_status.Data);
        }

        private void ScannedStatusChanged(object sender, string a_message)
        {

        }


        protected override void OnAppearing()
        {
            // The scanner is resolved from the FreshIOC container on every appearance. The
            // handlers added here are removed in OnDisappearing, so repeated appearances do not
            // stack duplicate subscriptions.
            scanner = FreshIOC.Container.Resolve<IScanner>();
            scanner.Enable();
            scanner.OnScanDataCollected += ScannedDataCollected;
            scanner.OnStatusChanged += ScannedStatusChanged;

            //turn on or off specific barcode types
            ZebraScannerConfig _config = new Plugin.Scanner.Zebra.ZebraScannerConfig();
            // UPC-E0 and UPC-E1 symbologies are switched off before the config is applied.
            _config.IsUPCE0 = false;
            _config.IsUPCE1 = false;
            scanner.SetConfig(_config);
        }

        protected override void OnDisappearing()
        {
            // Disabling the scanner and detaching both handlers stops scans reaching this page
            // while it is hidden.
            scanner = FreshIOC.Container.Resolve<IScanner>();
            if (scanner != null)
            {
                scanner.Disable();
                scanner.OnScanDataCollected -= ScannedDataCollected;
                scanner.OnStatusChanged -= ScannedStatusChanged;
            }
            base.OnDisappearing();
        }

        private async void Init()
        {
            // The delay lets the constructor finish before editing is read. Init is called before
            // editing is assigned, so without the delay the flag would still be false. After an
            // editing construction, case quantity gets focus; otherwise the item entry does.
            await Task.Delay(500);
            if (editing)
            {
                entryCaseQty.Focus();
            }
            else
            {
                entryItem.Focus();
            }
        }

        public async void MoveBack()
        {
            bool go = true;
            // A non-null SelectItem is treated as unsaved work. Navigation to the landing page
            // happens only if the alert returns true.
            if (viewModel.SelectItem != null)
                go = await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "Unsaved item.\n\nAre you sure you want to go back?", 2);
            if (go)
                await Shell.Current.GoToAsync($"//{nameof(InventoryLandingPage)}", false);
        }

        public async void MoveToReview()
        {
            await Navigation.PushAsync(new InventoryPage(false));
        }


        private async void InventoryTransactionType_Tapped(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new InventoryTransactionsTypePopup(this, viewModel));
        }


        private void ClearEntryItem_Clicked(object sender, EventArgs e)
        {
            lvItems.SelectedItem = null;
            entryItem.Focus();
        }

        private void entryItem_TextChanged(object sender, TextChangedEventArgs e)
        {
            fullItem = entryItem.Text;

            Items searchDesc;
            searchDesc = new Items();

            // Case-insensitive exact match on description or item code, e.g. "abc" matches an item
            // whose code is "ABC".
            List<Items> descByItem = (viewModel.Items.Where(x => x.Description.ToLower().Equals(fullItem.ToLower()) || x.ItemCode.ToString().ToLower().Equals(fullItem.ToLower()))).ToList();

            if (descByItem.Count == 1)
                searchDesc = (viewModel.Items.Where(x => x.Description.ToLower().Equals(fullItem.ToLower()) || x.ItemCode.ToString().ToLower().Equals(fullItem.ToLower()))).ToList()[0];


            if (!editing)
            {
                if (!String.IsNullOrEmpty(entryItem.Text))
                {
                    viewModel.LineItemVisible = true;

                    // Unless the text names exactly one item, the list shows every item whose code
                    // or description contains the text. For example, typing "ap" lists all items
                    // with "ap" in either field.
                    if ((viewModel.Items.Where(x => x.Description.ToLower().Equals(e.NewTextValue.ToLower()) || x.ItemCode.ToString().ToLower().Equals(e.NewTextValue.ToLower()))).ToList().Count != 1)
                        lvItems.ItemsSource = viewModel.Items.Where(x => x.Description.ToLower().Contains(e.NewTextValue.ToLower()) || x.ItemCode.ToString().ToLower().Contains(e.NewTextValue.ToLower()));



                    string fromList = "";

                    if (viewModel.SelectItem != null)
                        fromList = viewModel.SelectItem.ItemCode + ": " + viewModel.SelectItem.Description;
                    // Text shaped as "code: description" of the selected item was put there from a
                    // selection, not typed, so the list is hidden instead of filtered.
                    if (viewModel.SelectItem != null && fullItem == viewModel.SelectItem.ItemCode + ": " + viewModel.SelectItem.Description)
                    {
                        // full item passed into the field is a label string format
                        viewModel.LineItemVisible = false;
                        return;
                    }
                    // Covers the same label after entry_Focused cut it to its first 30 characters.
                    if (fromList.Length >= 30 && viewModel.SelectItem != null && fullItem == fromList.Substring(0, 30))
                    {
                        viewModel.LineItemVisible = false;
                        return;
                    }
                }
                else
                {
                    // Cleared text hides the list and restores the unfiltered item collection.
                    viewModel.LineItemVisible = false;
                    lvItems.ItemsSource = viewModel.Items;
                }
            }
        }

        private async void entryItem_Completed(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(entryItem.Text))
            {
                //if item result from entry exists in the items collection
                if ((viewModel.Items.Where(x => x.Description.ToLower().Equals(fullItem.ToLower()) || x.ItemCode.ToString().ToLower().Equals(fullItem.ToLower()))).ToList().Count == 1)
                {
                    viewModel.SelectItem = (viewModel.Items.Where(x => x.Description.ToLower().Equals(fullItem.ToLower()) || x.ItemCode.ToString().ToLower().Equals(fullItem.ToLower()))).ToList()[0];
                    if (viewModel.SelectItem != null)
                    {
                        // The list is hidden and weight tab behaviour set only when truck item
                        // data exists for the item. Otherwise the selection stays with the list
                        // still visible.
                        if ((await App.ItemRepo.GetTruckItemData(viewModel.SelectItem.ItemId)).Count > 0)
                        {
                            viewModel.LineItemVisible = false;

                            // A Catch of "S" removes the weight entry from the tab order.
                            if (viewModel.SelectItem.Catch == "S")
                                entryWeight.IsTabStop = false;
                            else
                                entryWeight.IsTabStop = true;
                        }
                    }
                }
                else // item doesn't exist
                {
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "No item found.", ErrorOptions.TEXT);
                    entryItem.Focus();
                    viewModel.LineItemVisible = false;
                }
            }
            else
            {
                entryItem.Focus();
                // Submitting an empty item entry opens the item picker popup instead.
                await PopupNavigation.Instance.PushAsync(new ItemsPopupView(viewModel,this));
            }
        }

        private void Item_Selected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Items;
            // A cleared selection, such as from ClearEntryItem_Clicked, raises this event with
            // null and is ignored.
            if (item == null)
                return;

            selectedItemCode = item.ItemCode;
            selectedItemDesc = item.Description;
        }


        #region Entry Actions
		public void EntryFocus() {
			entryItem.Focus();
		}

		public void CaseFocus() {
			entryCaseQty.Focus();
		}

		/// <summary>
		/// Catch "C" sends focus to weight first, any other value to case quantity. Nothing happens
		/// without a selected item.
		/// </summary>
		public void SetFocus() 
        {
            if (viewModel.SelectItem != null)
            {
                if (viewModel.SelectItem.Catch == "C")
                    entryWeight.Focus();
                else
                    entryCaseQty.Focus();
            }
        }

        private void entry_Focused(object sender, FocusEventArgs e)
        {
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                if (sender.Equals(entryItem))
                {
                    if (entryItem.Text != null)
                    {
                        fullItem = entryItem.Text;
                        // Truncation fires entryItem_TextChanged, which recognises the
                        // 30-character prefix of the selected label and keeps the list hidden. For
                        // example, a 36-character "code: description" becomes its first 30
                        // characters.
                        if (fullItem.Length >= 30)
                        {
                            entryItem.Text = entryItem.Text.Substring(0, 30);
                        }

                        // Selecting the whole text means the next keystroke replaces it.
                        entryItem.CursorPosition = 0;
                        entryItem.SelectionLength = entryItem.Text.Length;
                    }
                }


				if (sender.Equals(entryCaseQty)) {
					entryCaseQty.CursorPosition = 0;
					entryCaseQty.SelectionLength = entryCaseQty.Text.Length;
				}
				else if (sender.Equals(entryPcQty)) {
					entryPcQty.CursorPosition = 0;
					entryPcQty.SelectionLength = entryPcQty.Text.Length;
				}
				else if (sender.Equals(entryWeight)) {
					// For weight and cost, errors while selecting, such as from null text, are
					// swallowed so focusing never throws.
					try {
						entryWeight.CursorPosition = 0;
						entryWeight.SelectionLength = entryWeight.Text.Length;
					}
					catch { }
				} else if (sender.Equals(entryCost)) {
					try {
						entryCost.CursorPosition = 0;
						entryCost.SelectionLength = entryCost.Text.Length;
					}
					catch { }
				}
			});
		}
        #endregion

        #region Verification
        private void Input_TextChanged(object sender, TextChangedEventArgs e)
		{
			// An emptied field is reset to "0". That assignment raises this handler again, and "0"
			// parses cleanly.
			if (e.NewTextValue == "")
			{
				((Entry)sender).Text = "0";
				return;
			}
			int outValue;

			// Any text that fails int parsing reverts to the previous value, e.g. typing "12a"
			// restores "12". A lone "-" also reverts.
			if (!int.TryParse(e.NewTextValue, out outValue))
			{
				((Entry)sender).Text = e.OldTextValue;
			}
		}

		private void Decimal_TextChanged(object sender, TextChangedEventArgs e)
		{
			var entry = (Entry)sender;

			// Unlike the integer handler, an empty decimal field is left empty.
			if (String.IsNullOrEmpty(e.NewTextValue)) // detects if new value is null, then stops function and proceeds to next line
				return;

			// Counts the characters after the point. For "3.14159", IndexOf is 1 and 6 − 1 = 5
			// exceeds 2, so the text is cut to Substring(0, 4) = "3.14". Non-numeric characters
			// are not checked here.
			if (e.NewTextValue.Contains(".") &&
				(((e.NewTextValue.Length - 1) - e.NewTextValue.IndexOf(".")) > 2)) // number of characters from decimal point is greater than 2
			{
				// take characters from 0 to two characters beyond the indexOf decimal point
				var newEntry = e.NewTextValue.Substring(0, e.NewTextValue.IndexOf(".") + 2 + 1);
				entry.Text = newEntry;
				entry.SelectionLength = newEntry.Length;
			}
		}


 
        #endregion


    }
}
