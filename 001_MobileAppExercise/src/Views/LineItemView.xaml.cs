/*
 * Code-behind for the page where lines are entered for one sales header: each constructor builds a
 * LineItemViewModel as the binding context, and the handlers move keyboard focus from field to
 * field so that item, gross price, cents off, case quantity, piece quantity and weight can be
 * keyed in turn. An item is chosen by typing its code or description, by tapping the list, or
 * through an items popup. In picking mode, an empty item code or an all-zero quantity entry
 * selects the next sales line whose PickQty is still 0. The header id held in slshdrId is passed
 * on to the review popups and to the picking page opened by Pick.
 */
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Serilog;
using Syncfusion.ListView.XForms;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LineItemView : ContentPage
    {
        /// <summary>
        /// Shared by every handler; the focus order reads TransactionType, WeightEnabled,
        /// WeightReadOnly, CsQtyEnabled and Picking from it.
        /// </summary>
        LineItemViewModel viewModel;
        SlsLin slslin;
        int slshdrId;
        int itemId;
        string selectedItemCode = "";
        string selectedItemDesc = "";

        /// <summary>
        /// Opens the page in non-picking mode; the view model receives a reference to this page
        /// through its page field.
        /// </summary>
        public LineItemView(int slshdrId)
        {
            InitializeComponent();

            this.slshdrId = slshdrId;
            BindingContext = viewModel = new LineItemViewModel(slshdrId, false);
            viewModel.SlshdrId = slshdrId;
            viewModel.page = this;

        }
        public LineItemView(int slshdrId, bool pickingOrder)
        {
            InitializeComponent();

            this.slshdrId = slshdrId;
            BindingContext = viewModel = new LineItemViewModel(slshdrId, pickingOrder);
            viewModel.SlshdrId = slshdrId;
            viewModel.page = this;

        }
        /// <summary>
        /// Opens an existing line for editing; unlike the other two constructors, it does not
        /// assign SlshdrId or page on the view model here.
        /// </summary>
        public LineItemView(int slshdrId, int slslinId, Items editingItem, bool pickingOrder)
        {

            InitializeComponent();
            this.slshdrId = slshdrId;
            BindingContext = viewModel = new LineItemViewModel(slshdrId, slslinId, editingItem, pickingOrder, true);
        }
        protected override async void OnAppearing()
        {
            // Waits half a second so that focus is requested after the page has been shown, not
            // while it is still appearing.
            await Task.Delay(500);

            entryItem.Focus();

        }
        public void SearchFocus()
        {
            
            entryItem.Focus();

        }
        private void Item_Selected(object sender, SelectedItemChangedEventArgs e)
        {
            // The as-cast yields null when the selection is cleared (Clear_Clicked sets it to
            // null), so that case is skipped.
            Items item = e.SelectedItem as Items;
            if (item != null)
            {
                selectedItemCode = item.ItemCode;
                selectedItemDesc = item.Description;
                viewModel.SelectedItem(item);
                viewModel.ItemDetailsVisible = false;
            }
        }
        private void entryItem_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        private async void drpItems_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new ItemsPopupView(viewModel));

        }


        /// <summary>
        /// Bolds the label of the active side: lblReturn when the switch is on, lblSale when it is
        /// off.
        /// </summary>
        void Switch_PropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (((Switch)sender).IsToggled)
            {
                lblSale.FontAttributes = FontAttributes.None;
                lblReturn.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                lblSale.FontAttributes = FontAttributes.Bold;
                lblReturn.FontAttributes = FontAttributes.None;
            }


        }

        /// <summary>
        /// Moves focus to the next field when an entry is completed. For type "O" the chain ends
        /// back at the item entry, for example PcQty goes to Weight if WeightEnabled and otherwise
        /// to entryItem. For other types it loops among the quantity fields instead: after PcQty
        /// comes Weight if it is editable, and after Weight comes case or piece quantity.
        /// </summary>
        void entry_Completed(object sender, System.EventArgs e)
        {

            //check order type


            if (viewModel.TransactionType == "O")

            {

                if (sender == entryGrossPrice)

                {

                    entryCentsOff.Focus();

                }

                else if (sender == entryCentsOff)

                {

                    if (entryCaseQty.IsEnabled)

                    {

                        entryCaseQty.Focus();

                    }

                    else

                    {

                        entryPcQty.Focus();

                    }

                }

                else if (sender == entryCaseQty)

                {

                    entryPcQty.Focus();

                }

                else if (sender == entryPcQty)

                {

                    if (viewModel.WeightEnabled)

                    {

                        entryWeight.Focus();

                    }

                    else

                    {

                        entryItem.Focus();

                    }

                }

                else if (sender == entryWeight)

                {

                    entryItem.Focus();

                }

            }

            else

            {

                //checks the sender to focus the next entry

                if (sender == entryGrossPrice)

                {

                    entryCentsOff.Focus();

                }

                else if (sender == entryCentsOff)

                {

                    if (entryCaseQty.IsEnabled)

                    {

                        entryCaseQty.Focus();

                    }

                    else

                    {

                        entryPcQty.Focus();

                    }

                }

                else if (sender == entryCaseQty)

                {

                    entryPcQty.Focus();

                }

                else if (sender == entryPcQty)

                {

                    // Here the test is WeightReadOnly rather than WeightEnabled, and the fallback
                    // is the quantity fields rather than the item entry.
                    if (!viewModel.WeightReadOnly)

                    {

                        entryWeight.Focus();

                    }

                    else if (viewModel.CsQtyEnabled)

                    {

                        entryCaseQty.Focus();

                    }

                    else

                    {

                        entryPcQty.Focus();

                    }

                }

                else if (sender == entryWeight)

                {

                    if (viewModel.CsQtyEnabled)

                    {

                        entryCaseQty.Focus();

                    }

                    else

                    {

                        entryPcQty.Focus();

                    }

                }
            }
            //Check if quantities are zero
            if (viewModel.Picking)
            {
                // && binds tighter than ||, so this reads as (PcQty completed while weight is
                // read-only) or (Weight completed), meaning the last editable field of the line.
                if (sender == entryPcQty && viewModel.WeightReadOnly || sender == entryWeight)
                {
                    // A line finished with case, piece and weight all 0 is taken as a request for
                    // the next item to pick.
                    if (viewModel.CsQty == 0 && viewModel.PcQty == 0 && viewModel.Weight == 0)
                    {
                        //If they are zero it will check to get the next item that has not been read in the slslin and show what to read
                        for (int i = 0; i < viewModel.Slslin.Count; i++)
                        {
                            if (viewModel.Slslin[i].PickQty == 0)
                            {
                                // Codes are compared case-insensitively; a sales line with a null
                                // ItemCode never matches, and ElementAt(0) requires at least one
                                // item with that code, otherwise it throws.
                                viewModel.searchItem = viewModel.SelectItem = viewModel.items.Where(x => x.ItemCode.ToString().ToLower().Equals(viewModel.Slslin[i].ItemCode?.ToLower())).ToList().ElementAt(0);
                                viewModel.EntryItemVisible = false;
                                break;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Both branches bind a LineViewItemsPopupViewModel carrying the header id; type "O" gets
        /// the order variant of the popup.
        /// </summary>
        async void ReviewButton_Clicked(object sender, EventArgs e)
        {
            if (viewModel.TransactionType == "O")
            {
                LineViewItemsPopupViewModel lineViewItemsPopupViewModel = new  LineViewItemsPopupViewModel(viewModel);
                LineViewItemsPopupViewOrder lineItemsPopup = new LineViewItemsPopupViewOrder(viewModel);              
                lineViewItemsPopupViewModel.SlshdrId = slshdrId;
                lineItemsPopup.BindingContext = lineViewItemsPopupViewModel;
                await PopupNavigation.Instance.PushAsync(lineItemsPopup);
            }
            else
            {
                LineViewItemsPopupViewModel lineViewItemsPopupViewModel = new LineViewItemsPopupViewModel(viewModel);
                LineViewItemsPopupView lineItemsPopup = new LineViewItemsPopupView(viewModel);
                lineViewItemsPopupViewModel.SlshdrId = slshdrId;
                lineItemsPopup.BindingContext = lineViewItemsPopupViewModel;
                await PopupNavigation.Instance.PushAsync(lineItemsPopup);
            }

        }

        /// <summary>
        /// Keeps a numeric entry from staying empty. Setting Text raises this handler again with
        /// "0", which does not match, so it does not repeat.
        /// </summary>
        void entry_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (e.NewTextValue == "")
            {
                entry.Text = "0";
            };
        }

        void Clear_Clicked(System.Object sender, System.EventArgs e)
        {
            // Clearing the list selection raises Item_Selected with null, which that handler
            // ignores.
            lvItems.SelectedItem = null;

            entryItem.Focus();

        }
        void entry_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Runs after the focus event has been handled, so the cursor move and the full
            // selection are not overridden. For example, with "125" the cursor goes to 0 and all 3
            // characters are selected, so typing replaces the value.
            Device.BeginInvokeOnMainThread(() =>
            {
                //THis code is to move the cursor to the left and have the value selected to avoid issues with Autofill when the number is very long
                if (sender == entryCaseQty)
                {
                    entryCaseQty.CursorPosition = 0;
                    entryCaseQty.SelectionLength = entryCaseQty.Text.Length;
                }
                else if (sender == entryPcQty)
                {
                    entryPcQty.CursorPosition = 0;
                    entryPcQty.SelectionLength = entryPcQty.Text.Length;
                }
                else if (sender == entryWeight)
                {
                    entryWeight.CursorPosition = 0;
                    entryWeight.SelectionLength = entryWeight.Text.Length;
                }
            });

        }
        /// <summary>
        /// Resolves the typed item, then always sends focus on to case quantity, or to piece
        /// quantity when case quantity is disabled.
        /// </summary>
        async void entryItem_Completed(System.Object sender, System.EventArgs e)
        {
            bool toUseDefault = false;
            // Example: sales lines with PickQty 3, 0, 0 select the item of the second line. If
            // every line has been picked, toUseDefault stays false, and since the text is empty no
            // search runs.
            if (string.IsNullOrEmpty(entryItem.Text))
            {
                //when the entry Item Code is empty, select the next item in the slslin list that has not been read yet
                for (int i = 0; i < viewModel.Slslin.Count; i++)
                {
                    if (viewModel.Slslin[i].PickQty == 0)
                    {
                        toUseDefault = true;
                        viewModel.searchItem = viewModel.SelectItem = viewModel.items.Where(x => x.ItemCode.ToString().ToLower().Equals(viewModel.Slslin[i].ItemCode?.ToLower())).ToList().ElementAt(0);
                        viewModel.EntryItemVisible = false;
                        break;
                    }
                }
            }

            if (!toUseDefault)
            {
                // Matches the whole text, case-insensitively, against either Description or
                // ItemCode. One match selects that item. Zero matches, or two items sharing the
                // description, play the error sound and show the message.
                if (!string.IsNullOrEmpty(entryItem.Text))
                {
                    //Search for a match by code or description; anything other than exactly one match shows an error
                    if (viewModel.items.Where(x => x.Description.ToLower().Equals(entryItem.Text.ToLower()) || x.ItemCode.ToString().ToLower().Equals(entryItem.Text.ToLower())).ToList().Count == 1)
                    {
                        //If there is one, set it as selected item
                        viewModel.searchItem = viewModel.SelectItem = viewModel.items.Where(x => x.Description.ToLower().Equals(entryItem.Text.ToLower()) || x.ItemCode.ToString().ToLower().Equals(entryItem.Text.ToLower())).ToList().ElementAt(0);
                        viewModel.EntryItemVisible = false;
                    }
                    else
                    {
                        //no single match was found
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "No item found.", ErrorOptions.TEXT);
                        entryItem.Focus();
                    }
                }
            }
            if (entryCaseQty.IsEnabled)
            {
                entryCaseQty.Focus();
            }
            else
            {
                entryPcQty.Focus();
            }
        }
        /// <summary>
        /// Does nothing when case quantity is enabled, leaving focus where it is.
        /// </summary>
        public void EntryFocus()
        {
            if (!entryCaseQty.IsEnabled)
            {
                entryPcQty.Focus();
            }
        }
        /// <summary>
        /// "E" focuses piece quantity and any other value focuses case quantity, after the same
        /// half-second delay used in OnAppearing.
        /// </summary>
        public async void EntryFocus(string deftype)
        {
            await Task.Delay(500);
            if (deftype == "E")
            {
                entryPcQty.Focus();
            }
            else
            {
                entryCaseQty.Focus();
            }
        }
        /// <summary>
        /// The push is not awaited, so the handler returns before navigation finishes.
        /// </summary>
        void Complete_Clicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new TransactionsPage());

        }
        /// <summary>
        /// Opens the same TransactionsPage as Complete_Clicked.
        /// </summary>
        void Print_Clicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new TransactionsPage());

        }
        /// <summary>
        /// Pushes a new instance of this page for the same header, using the picking-mode
        /// constructor.
        /// </summary>
        public async void Pick()
        {

            await Navigation.PushAsync(new LineItemView(slshdrId,true));

        }
    }
 
}
