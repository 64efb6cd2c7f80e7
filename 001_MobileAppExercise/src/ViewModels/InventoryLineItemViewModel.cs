/*
 * Collects one inventory line on an entry page and saves it as an InvTrx through App.ItemRepo. The
 * short constructor builds the commands and loads the item list; the editing constructor chains to
 * it, then fills the fields from an existing line and locks the transaction type. Choosing an
 * item, by picker or scan, fills the display text, cost, truck stock and, for standard-weight
 * items, the weight, and every case or piece change recomputes weight and text color.
 * AddInventoryItem validates, writes the line, broadcasts "RefreshInv", then either returns to the
 * review list or clears for the next line.
 */
using MobileAppExercise.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// Backs the inventory line entry page: one receive, adjustment or physical count line, either
    /// new or (from the review list) an existing unposted line being edited.
    /// </summary>
    public class InventoryLineItemViewModel : BaseViewModel
    {
        /// <summary>
        /// The page supplies focus moves and navigation; the view model calls it directly rather
        /// than through bindings.
        /// </summary>
        Views.IInventoryEntryPage page;
        /// <summary>
        /// Set only by the editing constructor; its InvTrxId selects the row that AddInventoryItem
        /// reloads and updates.
        /// </summary>
        InvTrxDisplay invItem;
        /// <summary>
        /// Switches AddInventoryItem between update and insert, keeps the stored cost when an item
        /// is selected, and stops SelectItem moving focus.
        /// </summary>
        bool editing;
        /// <summary>
        /// Read only when saving a Receive line.
        /// </summary>
        public int invoiceRef;

        List<Items> items;
        Items selectItem;
        TruckItem truckItem;
        string entryItem;
        string selectedTransactionType;
        bool lineItemVisible;
        bool labelsVisible;
        bool transactionTypeEnabled;
        bool entriesVisible;
        bool costVisible;
        bool signIconVisible;
        bool csQtyReadOnly;
        bool weightReadOnly;
        bool printing;
        double opacity;
        double cost;
        int csQty;
        int pcQty;
        double weight;
        Color textColor;

        public InventoryLineItemViewModel(Views.IInventoryEntryPage page)
        {
            this.page = page;
            editing = false;
            Opacity = 1.0;
            Printing = false;
            TransactionTypeEnabled = true;
            EntriesVisible = true;
            TextColor = Color.Black;

            ReviewCommand = new Command(_ =>
            {
                page.MoveToReview();
            });

            BackCommand = new Command(_ =>
            {
                page.MoveBack();
            });

            ClearCommand = new Command(_ =>
            {
                Clear();
            });

            SignCommand = new Command<string>(field =>
            {
                ChangeSign(field);
            });

            AddInventoryItemCommand = new Command(_ =>
            {
                AddInventoryItem();
            });

            // Pieces completed: a catch-weight item still needs its weight, anything else is
            // added at once.
            AddInventoryItemSCommand = new Command(_ =>
            {
                if (SelectItem != null && SelectItem.Catch == "C")
                    page.SetFocus();
                else
                    AddInventoryItem();
            });

            // Result blocks the constructor until the repository returns, so Items is filled by
            // the time the constructor ends.
            Items = Task.Run(async () => await App.ItemRepo.GetAllItemsAsync()).Result;
        }

        public InventoryLineItemViewModel(Views.IInventoryEntryPage page, string trxDate, string type, int invoiceRef, InvTrxDisplay invItem, Items editingItem) : this(page)
        {
            this.invItem = invItem;
            this.invoiceRef = invoiceRef;
            // Must be set before SelectItem below, so selecting the item neither overwrites the
            // stored cost with LastCost nor moves focus.
            editing = true;
            SelectedTransactionType = TypeName(type);
            TransactionTypeEnabled = false;
            SelectItem = editingItem;
            // Transfer-out lines are stored negative, so negating again shows positive counts;
            // e.g. stored Qty -4 shows as PcQty 4.
            int sign = type == "O" ? -1 : 1;
            CsQty = sign * invItem.CaseQty;
            PcQty = sign * invItem.Qty;
            // Set after the quantities, whose setters recompute Weight for standard-weight items,
            // so the stored weight is what remains.
            Weight = sign * invItem.Weight;
            Cost = invItem.Cost;
        }

        /// <summary>
        /// InvTrx.Type code for a type as the popups name it.
        /// </summary>
        public static string TypeCode(string typeName)
        {
            switch (typeName)
            {
                case "Receive":
                    return "R";
                case "Adjustment":
                    return "A";
                case "Physical Count":
                    return "P";
                case "Transfer In":
                    return "I";
                case "Transfer Out":
                    return "O";
            }
            // Any other name, including null, maps to an empty code.
            return "";
        }

        /// <summary>
        /// Inverse of TypeCode; the editing constructor uses it to turn the stored code back into
        /// the picker's text, and unknown codes give an empty name.
        /// </summary>
        public static string TypeName(string typeCode)
        {
            switch (typeCode)
            {
                case "R":
                    return "Receive";
                case "A":
                    return "Adjustment";
                case "P":
                    return "Physical Count";
                case "I":
                    return "Transfer In";
                case "O":
                    return "Transfer Out";
            }
            return "";
        }

        #region Commands
        public ICommand ReviewCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand SignCommand { get; }
        public ICommand AddInventoryItemCommand { get; }
        public ICommand AddInventoryItemSCommand { get; }

        /// <summary>
        /// SelectItem is cleared first so the quantity setters' SetWeight does nothing and Weight
        /// ends at 0; the transaction type is left as it was.
        /// </summary>
        private void Clear()
        {
            SelectItem = null;
            EntryItem = "";
            TruckItem = null;
            LabelsVisible = false;
            CsQty = 0;
            PcQty = 0;
            Weight = 0;
            Cost = 0;
        }

        /// <summary>
        /// The field name comes from the command parameter and any other string does nothing;
        /// negating through the setters also recomputes weight and text color.
        /// </summary>
        private void ChangeSign(string field)
        {
            if (field == "CsQty")
                CsQty = -CsQty;
            else if (field == "PcQty")
                PcQty = -PcQty;
            else if (field == "Weight")
                Weight = -Weight;
        }

        private async void AddInventoryItem()
        {
            // Checks run in order type, item, quantity, and each failure shows an alert and stops
            // before anything is read or saved.
            if (string.IsNullOrEmpty(SelectedTransactionType))
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "Please select a transaction type.", ErrorOptions.TEXT);
                return;
            }
            if (SelectItem == null)
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "Please select an item.", ErrorOptions.TEXT);
                page.EntryFocus();
                return;
            }
            // A physical count of zero is a real count; other types need a quantity.
            if (SelectedTransactionType != "Physical Count" && CsQty == 0 && PcQty == 0 && Weight == 0)
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "Please enter a quantity.", ErrorOptions.TEXT);
                page.CaseFocus();
                return;
            }

            // The first control row supplies the truck, route and warehouse id; with no row the
            // record keeps the id it already had.
            List<Control> control = await App.ItemRepo.GetControlData();
            InvTrx invTrx;
            if (editing)
            {
                // Takes the first row returned for the line's id and overwrites only the fields
                // below, so the stored TrxDate and Posted survive an edit.
                invTrx = (await App.ItemRepo.GetInvTrxById(invItem.InvTrxId))[0];
            }
            else
            {
                invTrx = new InvTrx();
                // The date is stored as year-month-day text, and a new line starts with Posted 0.
                invTrx.TrxDate = DateTime.Now.ToString("yyyy-MM-dd");
                invTrx.Posted = 0;
            }
            invTrx.ItemId = SelectItem.ItemId;
            if (control.Count > 0)
                invTrx.TruckRteWhseId = control[0].TruckRteWhseId;
            invTrx.Type = TypeCode(SelectedTransactionType);
            // A transfer out leaves the truck: it is kept negative, as posting adds each line.
            int sign = invTrx.Type == "O" ? -1 : 1;
            // E.g. a Transfer Out of 2 cases saves CaseQty -2, while every other type saves the
            // signs as entered.
            invTrx.CaseQty = sign * CsQty;
            invTrx.Qty = sign * PcQty;
            invTrx.Weight = sign * Weight;
            invTrx.Cost = Cost;
            // Only Receive lines keep the invoice reference; every other type saves 0.
            invTrx.InvoiceRef = invTrx.Type == "R" ? invoiceRef : 0;

            if (editing)
                await App.ItemRepo.UpdateInventoryTransactionAsync(invTrx);
            else
                await App.ItemRepo.InsertInventoryTransactionAsync(invTrx);

            // Sent before navigating, so any subscriber can reload its list of lines before the
            // page returns to it.
            MessagingCenter.Send(this, "RefreshInv");

            if (editing)
            {
                // Back to the review list the line was opened from.
                await page.Navigation.PopAsync();
            }
            else
            {
                // Clear keeps the transaction type, so the next line starts with the same type and
                // focus goes back to the item entry.
                Clear();
                page.EntryFocus();
            }
        }
        #endregion

        /// <summary>
        /// Selects the item whose UPC (or chain item code) was scanned.
        /// </summary>
        public async void ScanBarcode(string data)
        {
            Items found = await App.ItemRepo.GetItemByBarcode(data);

            // SelectItem updates bound properties and page focus, so the result is applied on the
            // main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (found != null)
                    SelectItem = found;
                else
                    await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "No item found.", ErrorOptions.TEXT);
            });
        }

        private async void SetTruckItem(int itemId)
        {
            // Takes the first truck stock row for the item, or null when there is none; since this
            // is async void, TruckItem may arrive after the rest of SelectItem's updates.
            List<TruckItem> truckItems = await App.ItemRepo.GetTruckItemData(itemId);
            TruckItem = truckItems.Count > 0 ? truckItems[0] : null;
        }

        // Standard-weight items ("S") weigh their units at the item's standard weight.
        private void SetWeight()
        {
            // E.g. 2 cases of 12 plus 3 pieces at 1.5 gives (2*12+3)*1.5 = 40.5; other items keep
            // Weight as entered.
            if (SelectItem != null && SelectItem.Catch == "S")
                Weight = (CsQty * SelectItem.CaseCnt + PcQty) * SelectItem.StdWgt;
        }

        private void SetTextColor()
        {
            // Any negative quantity or weight turns the entry text red, so a reduction or flipped
            // sign stands out.
            TextColor = (CsQty < 0 || PcQty < 0 || Weight < 0) ? Color.Red : Color.Black;
        }

        #region Getters and Setters
        public List<Items> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public Items SelectItem
        {
            get
            {
                return selectItem;
            }
            set
            {
                // Setting null only stores and notifies, so the labels and entries keep their last
                // state until Clear resets them.
                selectItem = value;
                OnPropertyChanged(nameof(SelectItem));
                if (value != null)
                {
                    EntryItem = value.ItemCode + ": " + value.Description;
                    LineItemVisible = false;
                    LabelsVisible = true;
                    // A standard-weight item gets its weight computed, so its weight entry becomes
                    // read-only.
                    WeightReadOnly = value.Catch == "S";
                    if (!editing)
                        Cost = value.LastCost;
                    SetTruckItem(value.ItemId);
                    // Runs here too, so counts entered before the item was chosen are weighed at
                    // once.
                    SetWeight();
                    // When editing, the page focuses the cases entry itself once it is shown.
                    if (!editing)
                        page.SetFocus();
                }
            }
        }

        public TruckItem TruckItem
        {
            get
            {
                return truckItem;
            }
            set
            {
                truckItem = value;
                OnPropertyChanged(nameof(TruckItem));
            }
        }

        public string EntryItem
        {
            get
            {
                return entryItem;
            }
            set
            {
                entryItem = value;
                OnPropertyChanged(nameof(EntryItem));
            }
        }

        public string SelectedTransactionType
        {
            get
            {
                return selectedTransactionType;
            }
            set
            {
                selectedTransactionType = value;
                OnPropertyChanged(nameof(SelectedTransactionType));
                // Cost shows only for Receive and the sign buttons only for Adjustment; both
                // compare the display names that TypeCode reads.
                CostVisible = value == "Receive";
                SignIconVisible = value == "Adjustment";
            }
        }

        public bool LineItemVisible
        {
            get
            {
                return lineItemVisible;
            }
            set
            {
                lineItemVisible = value;
                OnPropertyChanged(nameof(LineItemVisible));
            }
        }

        public bool LabelsVisible
        {
            get
            {
                return labelsVisible;
            }
            set
            {
                labelsVisible = value;
                OnPropertyChanged(nameof(LabelsVisible));
            }
        }

        public bool TransactionTypeEnabled
        {
            get
            {
                return transactionTypeEnabled;
            }
            set
            {
                transactionTypeEnabled = value;
                OnPropertyChanged(nameof(TransactionTypeEnabled));
            }
        }

        public bool EntriesVisible
        {
            get
            {
                return entriesVisible;
            }
            set
            {
                entriesVisible = value;
                OnPropertyChanged(nameof(EntriesVisible));
            }
        }

        public bool CostVisible
        {
            get
            {
                return costVisible;
            }
            set
            {
                costVisible = value;
                OnPropertyChanged(nameof(CostVisible));
            }
        }

        public bool SignIconVisible
        {
            get
            {
                return signIconVisible;
            }
            set
            {
                signIconVisible = value;
                OnPropertyChanged(nameof(SignIconVisible));
            }
        }

        public bool CsQtyReadOnly
        {
            get
            {
                return csQtyReadOnly;
            }
            set
            {
                csQtyReadOnly = value;
                OnPropertyChanged(nameof(CsQtyReadOnly));
            }
        }

        public bool WeightReadOnly
        {
            get
            {
                return weightReadOnly;
            }
            set
            {
                weightReadOnly = value;
                OnPropertyChanged(nameof(WeightReadOnly));
            }
        }

        public bool Printing
        {
            get
            {
                return printing;
            }
            set
            {
                printing = value;
                OnPropertyChanged(nameof(Printing));
            }
        }

        public double Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                opacity = value;
                OnPropertyChanged(nameof(Opacity));
            }
        }

        public double Cost
        {
            get
            {
                return cost;
            }
            set
            {
                cost = value;
                OnPropertyChanged(nameof(Cost));
            }
        }

        public int CsQty
        {
            get
            {
                return csQty;
            }
            set
            {
                csQty = value;
                OnPropertyChanged(nameof(CsQty));
                // Each count change reruns SetWeight, so for standard-weight items Weight follows
                // the counts.
                SetWeight();
                SetTextColor();
            }
        }

        public int PcQty
        {
            get
            {
                return pcQty;
            }
            set
            {
                pcQty = value;
                OnPropertyChanged(nameof(PcQty));
                SetWeight();
                SetTextColor();
            }
        }

        public double Weight
        {
            get
            {
                return weight;
            }
            set
            {
                weight = value;
                OnPropertyChanged(nameof(Weight));
                // Weight never feeds back into the counts; it only recolors the text.
                SetTextColor();
            }
        }

        public Color TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }
        #endregion
    }
}
