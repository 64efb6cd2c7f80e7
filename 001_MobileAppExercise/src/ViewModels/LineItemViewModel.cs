/*
 * A bindable view model for entering and editing line items, where almost every property stores
 * its value and raises OnPropertyChanged under its own name so bound views refresh. A few setters
 * also derive other state as they are set. The case and piece quantity setters recompute Weight
 * and WeightDisplay when the selected item's Catch is "S". WeightTotal and TotalExtPrice write
 * formatted display strings, and the two price display setters add a "$" prefix. The color setters
 * force white while TransactionType is "O", searchItem looks up truck item and cost data, and
 * Toggled switches the screen between two layouts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MobileAppExercise.Models;
using Serilog;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using XamarinPrintStation;

namespace MobileAppExercise.ViewModels
{
    public partial class LineItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Assigning a new collection raises Slslin; adding or removing entries in the existing
        /// collection is reported by the ObservableCollection itself, not by this setter.
        /// </summary>
        public ObservableCollection<SlsLin> Slslin
        {
            get => slslin;
            set
            {
                slslin = value;
                OnPropertyChanged(nameof(Slslin));
            }
        }
        public SlsLin SelectedSlslin
        {
            get => selectedSlslin;
            set
            {
                selectedSlslin = value;
                OnPropertyChanged(nameof(SelectedSlslin));
            }
        }
		/// <summary>
		/// Also written by the searchItem setter whenever a non-null item is chosen, so bindings on
		/// ItemId refresh on selection too.
		/// </summary>
		public int ItemId {
			get => itemId;
            set
            {
                itemId = value;
                OnPropertyChanged(nameof(ItemId));
            }
		}
		public int PreviousItemSlslinId {
			get => previousItemSlslinId;
			set {
				previousItemSlslinId = value;
				OnPropertyChanged(nameof(PreviousItemSlslinId));
			}
		}
		public string Gp {
			get => gp;
            set
            {
                gp = value;
                OnPropertyChanged(nameof(Gp));
            }
		}
		public string EntryItem {
			get => entryItem;
            set
            {
                entryItem = value;
                OnPropertyChanged(nameof(EntryItem));
            }
		}
		/// <summary>
		/// A "$" is prepended only when the text has none at any position, so "12.50" becomes
		/// "$12.50" while "$12.50" is stored unchanged; null is stored as null without a prefix.
		/// </summary>
		public string GrossPriceDisplay {
			get => grossPriceDisplay;
			set
			{
				if (value != null)
				{
					if (!value.Contains("$"))
						grossPriceDisplay = value.Insert(0, "$");
					else
						grossPriceDisplay = value;
				}
				else
					grossPriceDisplay = value;
				OnPropertyChanged(nameof(GrossPriceDisplay));
			}
		}
		public double GrossPrice {
			get => grossPrice;
            set
            {
                grossPrice = value;
                OnPropertyChanged(nameof(GrossPrice));
            }
		}
		public Color TextColor
        {
            get => textColor;
            set
            {
                textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }
        /// <summary>
        /// TransactionType is read only at the moment of assignment, so the stored color is not
        /// re-evaluated if TransactionType changes afterwards.
        /// </summary>
        public Color BackgroundColor
        {
            get => backgroundColor;
            set
            {
                if (TransactionType != "O")
                {
                    backgroundColor = value;
                } 
                else
                {
                    // For type "O" the incoming color is discarded, yet the change notification
                    // below is still raised.
                    backgroundColor = Color.White;
                }
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }
        public ObservableCollection<ItemPricing> ItemPricing {
			get => itemPricing;
            set
            {
                itemPricing = value;
                OnPropertyChanged(nameof(ItemPricing));
            }
		}
		/// <summary>
		/// Follows the same rule as GrossPriceDisplay: "0.25" is stored as "$0.25", text already
		/// holding "$" is kept, and null stays null.
		/// </summary>
		public string CentsOffDisplay {
			get => centsOffDisplay;
			set 
			{
				if (value != null) 
				{
					if (!value.Contains ("$"))
						centsOffDisplay = value.Insert (0, "$");
					else
						centsOffDisplay = value;
				} 
				else
					centsOffDisplay = value;
				OnPropertyChanged (nameof (CentsOffDisplay));
			}
		}
		public double CentsOff {
			get => centsOff;
            set
            {
                centsOff = value;
                OnPropertyChanged(nameof(CentsOff));
            }
		}

		public string CentsOffText {
			get => centsOffText;
            set
            {
                centsOffText = value;
                OnPropertyChanged(nameof(CentsOffText));
            }
		}
		public double LastCost {
			get => lastCost; 
            set
            {
                lastCost = value;
                OnPropertyChanged(nameof(LastCost));
            }
		}
		public bool Discount {
			get => discount;
            set
            {
                discount = value;
                OnPropertyChanged(nameof(Discount));
            }
		}
		public string QtyLabel {
			get => qtyLabel;
            set
            {
                qtyLabel = value;
                OnPropertyChanged(nameof(QtyLabel));
            }
		}
		public string PickQtyLabel {
			get => pickQtyLabel;
            set
            {
                pickQtyLabel = value;
                OnPropertyChanged(nameof(PickQtyLabel));
            }
		}
		public string CaseQtyLabel {
			get => caseQtyLabel;
            set
            {
                caseQtyLabel = value;
                OnPropertyChanged(nameof(CaseQtyLabel));
            }
		}
		public string PickCaseQtyLabel {
			get => pickCaseQtyLabel;
            set
            {
                pickCaseQtyLabel = value;
                OnPropertyChanged(nameof(PickCaseQtyLabel));
            }
		}
		public int OrdQty {
			get => ordQty;
            set
            {
                ordQty = value;
                OnPropertyChanged(nameof(OrdQty));
            }
		}
		public int CaseQty
        {
            get => caseQty;
            set
            {
                caseQty = value;
                OnPropertyChanged(nameof(CaseQty));
            }
        }
		public int CaseOrdQty {
			get => caseOrdQty;
            set
            {
                caseOrdQty = value;
                OnPropertyChanged(nameof(CaseOrdQty));
            }
		}
		/// <summary>
		/// The field is assigned before the weight formula runs because the formula reads CsQty
		/// through its getter; with CaseCnt 12, CsQty 2, PcQty 3 and StdWgt 1.5 the weight is
		/// (2*12+3)*1.5 = 40.5 and WeightDisplay becomes "40.50". Weight notifications fire before
		/// CsQty's own, and any other Catch value leaves Weight untouched.
		/// </summary>
		public int CsQty {
			get => csQty;
			set 
			{
                csQty = value;
                if (SelectItem != null && SelectItem.Catch == "S")
                {
                    Weight = ((CsQty * SelectItem.CaseCnt) + PcQty) * SelectItem.StdWgt;
                    WeightDisplay = Weight.ToString("0.00");
                }
				OnPropertyChanged(nameof(CsQty));
			}
		}
		/// <summary>
		/// Kept separate from TotalCsQty; setting one never changes the other.
		/// </summary>
		public int CsQtyTotal {
			get => csQtyTotal;
            set
            {
                csQtyTotal = value;
                OnPropertyChanged(nameof(CsQtyTotal));
            }
		}
		public bool CsQtyEnabled {
			get => csQtyEnabled; 
            set
            {
                csQtyEnabled = value;
                OnPropertyChanged(nameof(CsQtyEnabled));
            }
		}
		public bool CsQtyReadOnly {
			get => csQtyReadOnly;
            set
            {
                csQtyReadOnly = value;
                OnPropertyChanged(nameof(CsQtyReadOnly));
            }
		}
		public string QtysHeaderText {
			get => qtysHeaderText;
            set
            {
                qtysHeaderText = value;
                OnPropertyChanged(nameof(QtysHeaderText));
            }
		}
		public Color CsQtyTextColor {
			get => csQtyTextColor;
            set
            {
                csQtyTextColor = value;
                OnPropertyChanged(nameof(CsQtyTextColor));
            }
		}
		/// <summary>
		/// Same rule as BackgroundColor: while TransactionType is "O" any value is replaced by
		/// white.
		/// </summary>
		public Color CsQtyBackgroundColor {
			get => csQtyBackgroundColor;
            set
            {
                if (TransactionType != "O")
                    csQtyBackgroundColor = value;
                else
                    csQtyBackgroundColor = Color.White;
                OnPropertyChanged(nameof(CsQtyBackgroundColor));
            }
		}
		/// <summary>
		/// Uses the same formula as CsQty, so either quantity changing keeps the standard weight
		/// current; e.g. CsQty 0, PcQty 5, StdWgt 2 gives 10 and "10.00". It only runs when
		/// SelectItem is non-null with Catch "S".
		/// </summary>
		public int PcQty {
			get => pcQty;
			set 
			{
                pcQty = value;
                if (SelectItem != null && SelectItem.Catch == "S")
                {
                    Weight = ((CsQty * SelectItem.CaseCnt) + PcQty) * SelectItem.StdWgt;
                    WeightDisplay = Weight.ToString("0.00");
                }
				OnPropertyChanged(nameof(PcQty));
			}
		}
		public int PcQtyTotal {
			get => pcQtyTotal;
            set
            {
                pcQtyTotal = value;
                OnPropertyChanged(nameof(PcQtyTotal));
            }
		}
		/// <summary>
		/// WeightReadOnly and WgtReadOnly are independent flags, each raising only its own name;
		/// setting one does not update the other.
		/// </summary>
		public bool WeightReadOnly {
			get => weightReadOnly;
            set
            {
                weightReadOnly = value;
                OnPropertyChanged(nameof(WeightReadOnly));
            }
		}
		public bool WgtReadOnly {
			get => wgtReadOnly;
            set
            {
                wgtReadOnly = value;
                OnPropertyChanged(nameof(WgtReadOnly));
            }
		}
		/// <summary>
		/// Written automatically by the CsQty and PcQty setters for Catch "S" items; in every other
		/// case it holds whatever text was last assigned.
		/// </summary>
		public string WeightDisplay {
			get => weightDisplay; 
			set
            {
                weightDisplay = value;
                OnPropertyChanged(nameof(WeightDisplay));
            }
		}
		/// <summary>
		/// Setting Weight directly does not refresh WeightDisplay, unlike WeightTotal, which keeps
		/// its display text in step.
		/// </summary>
		public double Weight {
			get => weight;
            set
            {
                weight = value;
                OnPropertyChanged(nameof(Weight));
            }
		}
		/// <summary>
		/// Also formats WeightTotalDisplay to two decimals with the current culture, so 3.456
		/// becomes "3.46"; the display notification fires before WeightTotal's.
		/// </summary>
		public double WeightTotal
        {
            get => weightTotal;
            set
            {
                weightTotal = value;
                WeightTotalDisplay = value.ToString("0.00");
                OnPropertyChanged(nameof(WeightTotal));
            }
        }
        public string WeightTotalDisplay { 
			get => weightTotalDisplay;
			set 
			{
				weightTotalDisplay = value;
				OnPropertyChanged (nameof (WeightTotalDisplay));
			}
		}
		public bool MultiScan {
			get => multiScan;
            set
            {
                multiScan = value;
                OnPropertyChanged(nameof(MultiScan));
            }
		}
		public double ScannedWeight {
			get =>  scannedWeight;
            set
            {
                scannedWeight = value;
                OnPropertyChanged(nameof(ScannedWeight));
            }
		}
		/// <summary>
		/// The display text is prefixed "Est: " when TransactionType is "O" and "Tot: " otherwise,
		/// with the amount in the current culture's currency format, e.g. 12.5 shows as "Est:
		/// $12.50" under en-US. The prefix is fixed at set time.
		/// </summary>
		public double TotalExtPrice
        {
            get => totalExtPrice;
            set
            {
                totalExtPrice = value;
                if (TransactionType == "O")
                    TotalExtPriceDisplay = "Est: " + String.Format("{0:C}", TotalExtPrice);
                else
                    TotalExtPriceDisplay = "Tot: " + String.Format("{0:C}", TotalExtPrice);

                OnPropertyChanged(nameof(TotalExtPrice));
            }
        }
        public string TotalExtPriceDisplay
        {
            get => totalExtPriceDisplay;
            set
            {
                totalExtPriceDisplay = value;
                OnPropertyChanged(nameof(TotalExtPriceDisplay));
            }
        }
        public double TotalPrice { 
			get => totalPrice;
			set 
			{
				totalPrice = value;
				OnPropertyChanged (nameof (TotalPrice));
			}
		}
		/// <summary>
		/// Holds its own value; nothing here derives it from CsQty or CsQtyTotal.
		/// </summary>
		public int TotalCsQty { 
			get =>  totalCsQty;
			set 
			{
				totalCsQty = value;
				OnPropertyChanged (nameof (TotalCsQty));
			}
		}
		public int TotalPcQty {
			get => totalPcQty;
			set 
			{
				totalPcQty = value;
				OnPropertyChanged (nameof (TotalPcQty));
			}
		}
		public double TotalWeight {
			get =>  totalWeight;
			set 
			{
				totalWeight = value;
				OnPropertyChanged (nameof (TotalWeight));
			}
		}
		public double TotalTare {
			get => totalTare;
			set 
			{
				totalTare = value;
				OnPropertyChanged (nameof (TotalTare));
			}
		}
		public ObservableCollection<Reason> Reasons {
			get =>  reasons;
            set
            {
                reasons = value;
                OnPropertyChanged(nameof(Reasons));
            }
		}
		public Reason SelectedReason {
			get => selectedReason;
            set
            {
                selectedReason = value;
                OnPropertyChanged(nameof(SelectedReason));
            }
		}

		public string SelectedReasonText {
			get => selectedReasonText;
			set
			{
				selectedReasonText = value;
				OnPropertyChanged(nameof(SelectedReasonText));
			}
		}
		/// <summary>
		/// A List does not report item changes, so bound views refresh only when a whole new list
		/// is assigned; the same holds for Promotions, items, DisplayItems and ItemCategories.
		/// </summary>
		public List<SlsHdr> Transaction {
			get => transaction;
			set {
				transaction = value;
				OnPropertyChanged (nameof (Transaction));
			}
		}
		public List<Promotions> Promotions {
			get =>  promotions;
			set 
			{
				promotions = value;
				OnPropertyChanged (nameof (Promotions));
			}
		}

		public TruckItem TruckItem 
		{
			get => truckItem;
			set 
			{
				truckItem = value;
				OnPropertyChanged(nameof(TruckItem));

			}
		}
		/// <summary>
		/// The change is raised under the lowercase name "items", so bindings must use that exact
		/// casing.
		/// </summary>
		public List<Items> items { 
			get => _items; 
			set 
			{
				_items = value;
				OnPropertyChanged (nameof (items));
			}
		}
		public List<ItemsDisplay> DisplayItems {
			get => displayItems;
			set 
			{
				displayItems = value;
				OnPropertyChanged (nameof (DisplayItems));

			}
		}
		public List<ItemCategories> ItemCategories {
			get => itemCategories;
			set 
			{
				itemCategories = value;
				OnPropertyChanged (nameof (ItemCategories));
			}
		}

		public Items PreviousItem {
			get =>  previousItem;
			set 
			{
				previousItem = value;
				OnPropertyChanged (nameof (PreviousItem));
			}
		}
		/// <summary>
		/// For a non-null item this sets ItemId, then calls SetTruckItem and then SetCost with the
		/// item's id. Any exception from either call is swallowed: if SetTruckItem throws, SetCost
		/// is skipped and nothing is reported. Assigning null stores null, leaves ItemId at its
		/// previous value and still raises the notification.
		/// </summary>
		public Items searchItem { 
			get => _searchItem; 
			set 
			{
				_searchItem = value;
				if (searchItem != null) 
				{
					ItemId = searchItem.ItemId;
					try
					{
						SetTruckItem ();
						SetCost (searchItem.ItemId);
					} catch {}
				}
				OnPropertyChanged (nameof (searchItem));
			}
		}
		public bool ShipAll {
			get =>  shipAll;
			set 
			{
				shipAll = value;
				OnPropertyChanged (nameof (ShipAll));
			}
		}
		public bool ShippingAll {
			get => shippingAll;
			set {
				shippingAll = value;
				OnPropertyChanged (nameof (ShippingAll));
			}
		}
		public bool AutoAdd {
			get => autoAdd; 
            set
            {
                autoAdd = value;
                OnPropertyChanged(nameof(AutoAdd));
            }
		}
		public bool ShowedMessage {
			get => showedMessage;
            set
            {
                showedMessage = value;
                OnPropertyChanged(nameof(ShowedMessage));
            }
		}
		public bool Editing { 
			get => editing;
			set
			{
				editing = value;
				OnPropertyChanged (nameof (Editing));
			}
		}
		public bool EditingTransaction {
			get =>  editingTransaction;
			set 
			{
				editingTransaction = value;
				OnPropertyChanged (nameof (EditingTransaction));
			}
		}
		public bool Scanning {
			get => scanning;
            set
            {
                scanning = value;
                OnPropertyChanged(nameof(Scanning));
            }
		}
		public bool Picking {
			get => picking;
			set
			{
				picking = value;
				OnPropertyChanged(nameof(Picking));
			}
		}
		public bool NotPicked {
			get => notPicked;
			set
			{
				notPicked = value;
				OnPropertyChanged(nameof(NotPicked));
			}
		}
		public int PickingCount {
			get => pickingCount;
			set
			{
				pickingCount = value;
				OnPropertyChanged(nameof(PickingCount));
			}
		}
		public bool PickVisible {
			get => pickVisible;
			set
			{
				pickVisible = value;
				OnPropertyChanged(nameof(PickVisible));
			}
		}
		/// <summary>
		/// Toggled is notified first, then Clear runs unless Editing is true, and only after that
		/// are the layout properties for the new mode applied.
		/// </summary>
		public bool Toggled {
			get => toggled;
			set 
			{
				toggled = value;
				OnPropertyChanged (nameof (Toggled));
				if (!Editing) 
					Clear ();
				// The true branch bolds Return, shows the reason code and return label, hides item
				// entry and order quantity, and uses a red border.
				if (toggled) {
					LineType = true;
					LineItemBorderColor = Color.Red;
					EntryItemVisible = false;
					ReasonCodeVisible = true;
					ReturnLabelVisible = true;
					SaleBold = FontAttributes.None;
					ReturnBold = FontAttributes.Bold;
					OrdQuantityVisible = false;
				} else {
					LineType = false;
					LineItemBorderColor = Color.Transparent;
					EntryItemVisible = true;
					// Only this branch sets LineItemPickerVisible; switching back to true leaves
					// it at its last value.
					LineItemPickerVisible = true;
					ReasonCodeVisible = false;
					ReturnLabelVisible = false;
					SaleBold = FontAttributes.Bold;
					ReturnBold = FontAttributes.None;
					OrdQuantityVisible = true;
				}
			}
		}

		public bool ItemViewVisible {
			get => itemViewVisible;
			set 
			{
				itemViewVisible = value;
				OnPropertyChanged (nameof (ItemViewVisible));
			}
		}

		public bool GridViewVisible {
			get => gridViewVisible;
			set 
			{
				gridViewVisible = value;
				OnPropertyChanged (nameof (GridViewVisible));
			}
		}
		public bool HideParsCol {
			get =>  hideParsCol;
			set 
			{
				hideParsCol = value;
				OnPropertyChanged(nameof(HideParsCol));
			}
		}
		public bool EntryItemVisible {
			get =>  entryItemVisible;
			set 
			{
				entryItemVisible = value;
				OnPropertyChanged(nameof(EntryItemVisible));
			}
		}

		public bool SaleReturnVisible {
			get => saleReturnVisible;
			set
			{
				saleReturnVisible = value;
				OnPropertyChanged (nameof (SaleReturnVisible));
			}
		}

		public FontAttributes SaleBold {
			get => saleBold;
			set 
			{
				saleBold = value;
				OnPropertyChanged (nameof (SaleBold));
			}
		}
		public FontAttributes ReturnBold {
			get => returnBold;
			set 
			{
				returnBold = value;
				OnPropertyChanged (nameof (ReturnBold));
			}
		}
		public double EstimatedPrice {
			get =>  estimatedPrice;
			set 
			{
				estimatedPrice = value;
				OnPropertyChanged (nameof (EstimatedPrice));
			}
		}
		/// <summary>
		/// Storing the text runs no search in this setter; it only notifies bindings.
		/// </summary>
		public string SearchText {
			get => searchText;
			set 
			{
				searchText = value;
				OnPropertyChanged (nameof (SearchText));
			}
		}
    }
}
