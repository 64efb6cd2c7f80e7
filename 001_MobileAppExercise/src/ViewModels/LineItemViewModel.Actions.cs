/*
 * Drives line entry for one sales transaction. It loads the header, customer, items, reasons,
 * promotions and lines, prices the chosen item, and writes lines to the repository. Every entry
 * path (search, scan or editing a saved line) ends in the SelectItem setter, which prices the item
 * and sets which quantity and weight fields apply. AddItem then inserts or updates the SlsLin,
 * recalculates the header and reloads the totals. The grid view writes lines through
 * AddGridItemsToOrder instead, and Complete, Pick and Print move the transaction on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    public partial class LineItemViewModel
    {
        ObservableCollection<SlsLin> slslin;
        SlsLin selectedSlslin;
        int itemId, previousItemSlslinId, ordQty, caseQty, caseOrdQty, csQty, csQtyTotal, pcQty, pcQtyTotal, totalCsQty, totalPcQty, pickingCount;
        string gp, entryItem, grossPriceDisplay, centsOffDisplay, centsOffText, qtyLabel, pickQtyLabel, caseQtyLabel, pickCaseQtyLabel, qtysHeaderText, weightDisplay, weightTotalDisplay, totalExtPriceDisplay, selectedReasonText, searchText;
        double grossPrice, centsOff, lastCost, weight, weightTotal, scannedWeight, totalExtPrice, totalPrice, totalWeight, totalTare, estimatedPrice;
        Color textColor, backgroundColor, csQtyTextColor, csQtyBackgroundColor;
        ObservableCollection<ItemPricing> itemPricing;
        bool discount, csQtyEnabled, csQtyReadOnly, weightReadOnly, wgtReadOnly, multiScan, shipAll, shippingAll, autoAdd, showedMessage, editing, editingTransaction, scanning, picking, notPicked, pickVisible, toggled, itemViewVisible, gridViewVisible, hideParsCol, entryItemVisible, saleReturnVisible;
        ObservableCollection<Reason> reasons;
        Reason selectedReason;
        List<SlsHdr> transaction;
        List<Promotions> promotions;
        TruckItem truckItem;
        List<Items> _items;
        List<ItemsDisplay> displayItems;
        List<ItemCategories> itemCategories;
        Items previousItem, _searchItem;
        FontAttributes saleBold, returnBold;

        public int SlshdrId { get; set; }
        /// <summary>
        /// Set from outside. AddItem, ScanBarcode and the grid calls skip a null page, but
        /// SwitchOrderView, Complete and Pick call it directly.
        /// </summary>
        public LineItemPage lineItemPage;
        public LineItemView page;
        /// <summary>
        /// Stays true unless the edit constructor passes false. Load reads it to set ReasonVisible.
        /// </summary>
        public bool bSale = true;

        Customers customer;
        /// <summary>
        /// SlsLinId of the line being edited. When it is 0, or when Editing is false, AddItem
        /// inserts a new line.
        /// </summary>
        int editingSlslinId;

        public LineItemViewModel(int slshdrId, bool pickingOrder)
        {
            SlshdrId = slshdrId;
            // Set before Load because Load copies Picking into PickVisible.
            Picking = pickingOrder;
            Load();
        }

        public LineItemViewModel(int slshdrId, int slslinId, Items item, bool picking, bool sale)
        {
            SlshdrId = slshdrId;
            Picking = picking;
            // Set before Load so that ReasonVisible reflects it.
            bSale = sale;
            Load();
            Editing = true;
            editingSlslinId = slslinId;
            // Blocks until the saved line is read. If no line is found, the prices computed by the
            // setter stay and the quantities stay 0.
            var line = Task.Run(async () => await App.ItemRepo.GetSlsLinBySlsLinIdAsync(slslinId)).Result.FirstOrDefault();
            // The setter prices the item from current pricing and promotions. The saved values
            // below then overwrite GrossPrice and CentsOff, so an edit shows what was stored.
            SelectItem = item;
            if (line != null)
            {
                // A stored LineType of 1 marks a return line, shown here as true.
                LineType = line.LineType == 1;
                GrossPrice = line.GrossPrice;
                GrossPriceDisplay = line.GrossPrice.ToString("0.00");
                CentsOff = line.CentsOff;
                CentsOffDisplay = line.CentsOff.ToString("0.00");
                // An order edits its ordered case and piece quantities and its estimated weight.
                // Every other type edits the picked quantities and the gross weight.
                if (TransactionType == "O")
                {
                    CsQty = line.CaseOrdQty;
                    PcQty = line.OrdQty;
                    Weight = line.EstWgt;
                }
                else
                {
                    CsQty = line.CasePickQty;
                    PcQty = line.PickQty;
                    Weight = line.GrossWgt;
                }
                WeightDisplay = Weight.ToString("0.00");
                // A reason id of 0 means no reason. An id that is not in Reasons leaves
                // SelectedReason and its text null.
                if (line.ReasonId > 0)
                {
                    SelectedReason = Reasons.FirstOrDefault(r => r.ReasonId == line.ReasonId);
                    SelectedReasonText = SelectedReason?.Description;
                }
            }
        }

        // Reads the header, the customer, the item lists and the totals. Runs synchronously so
        // TransactionType is known as soon as the constructor returns.
        void Load()
        {
            // The header is the first row of the lookup, and its Type drives every later branch.
            Transaction = Task.Run(async () => await App.ItemRepo.GetSlsHdrById(SlshdrId)).Result;
            TransactionType = Transaction[0].Type;
            customer = Task.Run(async () => await App.ItemRepo.GetItemCustomerByIdAsync(Transaction[0].CustomerId)).Result.FirstOrDefault();
            var control = Task.Run(async () => await App.ItemRepo.GetControlData()).Result.FirstOrDefault();
            // The grid is used only for an order whose control row asks for GRID. A missing
            // control row, or any other type, gives ITEM.
            OrderView = TransactionType == "O" && control?.OrderView == "GRID" ? "GRID" : "ITEM";
            items = Task.Run(async () => await App.ItemRepo.GetAllItemsAsync()).Result;
            ItemCategories = Task.Run(async () => await App.ItemRepo.GetAllItemCategories()).Result;
            Reasons = new ObservableCollection<Reason>(Task.Run(async () => await App.ItemRepo.GetReasonsAsync()).Result);
            // ShipDate is parsed with the current culture and rewritten as MM/dd/yyyy. A missing
            // customer sends chain 0.
            Promotions = Task.Run(async () => await App.ItemRepo.GetPromotionsByDate(DateTime.Parse(Transaction[0].ShipDate).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), customer?.ChainId ?? 0)).Result;
            // The par list is loaded only for an order with a customer. Otherwise DisplayItems
            // stays null, which NextCategory checks for.
            if (TransactionType == "O" && customer != null)
            {
                DisplayItems = Task.Run(async () => await App.ItemRepo.GetItemsWithPars(customer.CustomerId)).Result;
            }

            ItemViewVisible = OrderView == "ITEM";
            GridViewVisible = OrderView == "GRID";
            CategoryVisible = OrderView == "GRID";
            EntryItemVisible = true;
            CsQtyEnabled = true;
            WeightEnabled = true;
            PickVisible = Picking;
            ReasonVisible = !bSale;

            PrintCommand = new Command(() => Print());
            CompleteCommand = new Command(() => Complete());
            OrderViewCommand = new Command(() => SwitchOrderView());
            PickCommand = new Command(() => Pick());
            NextCatCommand = new Command(async () => await NextCategory());
            AddItemCommand = new Command(async () => await AddItem());

            // Runs last, after TransactionType is set, because LoadTotals branches on it.
            LoadTotals();
        }

        public string TransactionType { get; set; }
        public string OrderView { get; set; }

        public ICommand PrintCommand { get; private set; }
        public ICommand CompleteCommand { get; private set; }
        public ICommand OrderViewCommand { get; private set; }
        public ICommand PickCommand { get; private set; }
        public ICommand NextCatCommand { get; private set; }
        public ICommand AddItemCommand { get; private set; }

        bool lineType;
        public bool LineType
        {
            get => lineType;
            set { lineType = value; OnPropertyChanged(nameof(LineType)); }
        }

        int colPosition;
        public int ColPosition
        {
            get => colPosition;
            set { colPosition = value; OnPropertyChanged(nameof(ColPosition)); }
        }

        bool showTotals;
        public bool ShowTotals
        {
            get => showTotals;
            set { showTotals = value; OnPropertyChanged(nameof(ShowTotals)); }
        }

        bool itemDetailsVisible;
        public bool ItemDetailsVisible
        {
            get => itemDetailsVisible;
            set { itemDetailsVisible = value; OnPropertyChanged(nameof(ItemDetailsVisible)); }
        }

        bool lineItemVisible;
        public bool LineItemVisible
        {
            get => lineItemVisible;
            set { lineItemVisible = value; OnPropertyChanged(nameof(LineItemVisible)); }
        }

        bool reasonVisible;
        public bool ReasonVisible
        {
            get => reasonVisible;
            set { reasonVisible = value; OnPropertyChanged(nameof(ReasonVisible)); }
        }

        bool categoryVisible;
        public bool CategoryVisible
        {
            get => categoryVisible;
            set { categoryVisible = value; OnPropertyChanged(nameof(CategoryVisible)); }
        }

        bool entryReadOnly;
        public bool EntryReadOnly
        {
            get => entryReadOnly;
            set { entryReadOnly = value; OnPropertyChanged(nameof(EntryReadOnly)); }
        }

        bool weightEnabled;
        public bool WeightEnabled
        {
            get => weightEnabled;
            set { weightEnabled = value; OnPropertyChanged(nameof(WeightEnabled)); }
        }

        Color lineItemBorderColor;
        public Color LineItemBorderColor
        {
            get => lineItemBorderColor;
            set { lineItemBorderColor = value; OnPropertyChanged(nameof(LineItemBorderColor)); }
        }

        bool lineItemPickerVisible, reasonCodeVisible, returnLabelVisible, ordQuantityVisible, processingVisible;
        public bool LineItemPickerVisible
        {
            get => lineItemPickerVisible;
            set { lineItemPickerVisible = value; OnPropertyChanged(nameof(LineItemPickerVisible)); }
        }
        public bool ReasonCodeVisible
        {
            get => reasonCodeVisible;
            set { reasonCodeVisible = value; OnPropertyChanged(nameof(ReasonCodeVisible)); }
        }
        public bool ReturnLabelVisible
        {
            get => returnLabelVisible;
            set { returnLabelVisible = value; OnPropertyChanged(nameof(ReturnLabelVisible)); }
        }
        public bool OrdQuantityVisible
        {
            get => ordQuantityVisible;
            set { ordQuantityVisible = value; OnPropertyChanged(nameof(OrdQuantityVisible)); }
        }
        public bool ProcessingVisible
        {
            get => processingVisible;
            set { processingVisible = value; OnPropertyChanged(nameof(ProcessingVisible)); }
        }

        ObservableCollection<SlsLin> underShippedItems = new ObservableCollection<SlsLin>();
        public ObservableCollection<SlsLin> UnderShippedItems
        {
            get => underShippedItems;
            set { underShippedItems = value; OnPropertyChanged(nameof(UnderShippedItems)); }
        }

        Items selectItem;
        public Items SelectItem
        {
            get => selectItem;
            set
            {
                selectItem = value;
                // A null item leaves EntryItem, the prices and the field states as they were.
                if (selectItem != null)
                {
                    EntryItem = selectItem.ItemCode + ": " + selectItem.Description;
                    SetGrossPrice(selectItem.ItemCode);
                    SetCentsOff(selectItem.ItemCode);
                    CheckDefType(selectItem.deftype);
                }
                OnPropertyChanged(nameof(SelectItem));
            }
        }

        // An item picked from the search list becomes the line being entered. In picking mode
        // the ordered line of that item is loaded.
        public void SelectedItem(Items item)
        {
            // Clear must run before SelectItem, because Clear zeroes GrossPrice and CentsOff. In
            // the other order the freshly computed price would be wiped.
            Clear();
            // SetTruckItem reads searchItem.
            searchItem = item;
            SelectItem = item;
            if (Picking)
            {
                // When picking, the order's line for this item prefills the entry, and Editing
                // makes AddItem update that line and mark it picked. With no line, AddItem inserts
                // a new one.
                var line = Task.Run(async () => await App.ItemRepo.GetSlsLinBySlsLinByItem(SlshdrId, item.ItemId)).Result.FirstOrDefault();
                if (line != null)
                {
                    Editing = true;
                    editingSlslinId = line.SlsLinId;
                    CsQty = line.CaseOrdQty;
                    PcQty = line.OrdQty;
                    GrossPrice = line.GrossPrice;
                    GrossPriceDisplay = line.GrossPrice.ToString("0.00");
                    CentsOff = line.CentsOff;
                    CentsOffDisplay = line.CentsOff.ToString("0.00");
                }
            }
        }

        // Deftype "E" items are sold by the piece, so the case entry is off; catch weight items
        // ("C") take a weight, fixed weight items ("S") compute it from the quantities.
        public void CheckDefType(string deftype)
        {
            // The two case flags follow deftype. All three weight flags follow the item's Catch,
            // and only "C" lets a weight be typed. With no item, the weight flags keep their last
            // values.
            CsQtyEnabled = deftype != "E";
            CsQtyReadOnly = deftype == "E";
            if (SelectItem != null)
            {
                WeightEnabled = SelectItem.Catch == "C";
                WeightReadOnly = SelectItem.Catch != "C";
                WgtReadOnly = SelectItem.Catch != "C";
            }
        }

        public void NoEdit()
        {
            EntryReadOnly = true;
        }

        public void Processing(bool processing)
        {
            ProcessingVisible = processing;
        }

        /// <summary>
        /// Clears edit state and the entered values, but not the item, SelectedReason or LineType.
        /// </summary>
        void Clear()
        {
            Editing = false;
            editingSlslinId = 0;
            CsQty = 0;
            PcQty = 0;
            Weight = 0;
            WeightDisplay = "0.00";
            GrossPrice = 0;
            GrossPriceDisplay = "0.00";
            CentsOff = 0;
            CentsOffDisplay = "0.00";
        }

        void SetTruckItem()
        {
            // Reads searchItem, so it relies on an earlier SelectedItem call. It takes the first
            // truck row, or null.
            TruckItem = Task.Run(async () => await App.ItemRepo.GetTruckItemData(searchItem.ItemId)).Result.FirstOrDefault();
        }

        void SetCost(int itemId)
        {
            // Uses the cost from the loaded item list, or 0 when the id is not there.
            LastCost = items.FirstOrDefault(i => i.ItemId == itemId)?.LastCost ?? 0;
        }

        // The customer's price for the item; a running promotion's price replaces it.
        public void SetGrossPrice(string itemCode)
        {
            // Pricing is looked up by customer code and item code. With no rows the price starts
            // at 0.
            ItemPricing = new ObservableCollection<ItemPricing>(Task.Run(async () => await App.ItemRepo.GetItemPricingAsync(customer?.CustomerCode, itemCode)).Result);
            double price = ItemPricing.Count > 0 ? ItemPricing[0].NetPrice : 0;
            var item = items.FirstOrDefault(i => i.ItemCode == itemCode);
            // Only a promotion for this item with a positive price counts, and the first one wins.
            // Example: a net price of 2.50 and a promotion price of 1.99 give GrossPrice 1.99,
            // shown as "1.99".
            var promo = item == null ? null : Promotions?.FirstOrDefault(p => p.itemId == item.ItemId && p.price > 0);
            if (promo != null)
            {
                price = promo.price.Value;
            }
            GrossPrice = price;
            Gp = price.ToString("0.00");
            GrossPriceDisplay = price.ToString("0.00");
        }

        // Cents off comes from a running promotion of the item.
        public void SetCentsOff(string itemCode)
        {
            var item = items.FirstOrDefault(i => i.ItemCode == itemCode);
            var promo = item == null ? null : Promotions?.FirstOrDefault(p => p.itemId == item.ItemId && p.centsOff > 0);
            // With no promotion that has positive cents off, CentsOff is 0 and the flag text is
            // null.
            CentsOff = promo?.centsOff ?? 0;
            CentsOffText = promo?.showCentsFlag;
            CentsOffDisplay = CentsOff.ToString("0.00");
        }

        double ReadDouble(string text, double fallback)
        {
            // Strips dollar signs and parses with the current culture. "$3.25" gives 3.25, while
            // null, blank or text like "abc" returns the fallback.
            return double.TryParse((text ?? "").Replace("$", ""), out double value) ? value : fallback;
        }

        // Writes the line being entered: a new SlsLin, or the edited one, then the header total.
        public async Task AddItem()
        {
            // The guards run in order: no item does nothing, a return line without a reason raises
            // an alert, and zero cases with zero pieces returns without writing anything.
            if (SelectItem == null)
                return;
            if (LineType && SelectedReason == null)
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "Select a reason for the return.", ErrorOptions.TEXT);
                return;
            }
            if (CsQty == 0 && PcQty == 0)
                return;

            // The display texts override the bound numbers, so values typed into the price, cents
            // off and weight fields are the ones used.
            GrossPrice = ReadDouble(GrossPriceDisplay, GrossPrice);
            CentsOff = ReadDouble(CentsOffDisplay, CentsOff);
            Weight = ReadDouble(WeightDisplay, Weight);

            var item = SelectItem;
            // Only Catch "E" is priced by the piece; every other value is priced by weight.
            string unitType = item.Catch == "E" ? "E" : "W";
            // Tare applies only when TarePerFlag is set, and cases and pieces count alike.
            // Example: TareWgt 0.5 with 2 cases and 3 pieces gives 2.5.
            double tare = item.TarePerFlag ? item.TareWgt * (CsQty + PcQty) : 0;
            double extPrice;
            // Priced by the piece: price 4.00, cents off 0.50, 2 cases of CaseCnt 12 plus 3 pieces
            // gives 3.50 × 27 = 94.50. Priced by weight: 3.50 × (20.0 − 2.5) = 61.25.
            if (unitType == "E")
                extPrice = (GrossPrice - CentsOff) * ((CsQty * item.CaseCnt) + PcQty);
            else
                extPrice = (GrossPrice - CentsOff) * (Weight - tare);
            int reasonId = LineType && SelectedReason != null ? SelectedReason.ReasonId : 0;

            int slslinId = editingSlslinId;
            if (!Editing || slslinId == 0)
            {
                var lines = await App.ItemRepo.GetSlsLinAsync(SlshdrId);
                // The next LineNum is one past the highest stored one, or 1 for an empty
                // transaction. The new id is then read back as the last inserted line.
                int lineNum = lines.Count == 0 ? 1 : lines.Max(l => l.LineNum) + 1;
                App.ItemRepo.InsertSlsLin(SlshdrId, item.ItemId, LastCost, GrossPrice, extPrice, CentsOff, CsQty, PcQty, Weight, tare, LineType, TransactionType, lineNum, CsQty > 0 ? "C" : "E", unitType, Discount);
                slslinId = (await App.ItemRepo.GetLastSlsLin())[0].SlsLinId;
                // The insert takes no reason id, so a return's reason is written by a second
                // update of the same line.
                if (reasonId > 0)
                    App.ItemRepo.UpdateSlsLin(TransactionType, slslinId, extPrice, CentsOff, CsQty, PcQty, Weight, GrossPrice, tare, reasonId, Discount);
            }
            else
            {
                // An order line edited outside picking uses the update without a reason. Every
                // other edit passes reasonId, which is 0 for sale lines.
                if (TransactionType == "O" && !Picking)
                    App.ItemRepo.UpdateSlsLin(TransactionType, slslinId, extPrice, CentsOff, CsQty, PcQty, Weight, GrossPrice, tare, Discount);
                else
                    App.ItemRepo.UpdateSlsLin(TransactionType, slslinId, extPrice, CentsOff, CsQty, PcQty, Weight, GrossPrice, tare, reasonId, Discount);
                // When picking, the line is marked picked after its quantities are written.
                if (Picking)
                    await App.ItemRepo.PickItem(slslinId);
            }

            // The header is recalculated from the stored lines before the list and totals are
            // reloaded.
            await App.ItemRepo.SlsHdrRecalc(SlshdrId);
            LoadTotals();

            // Resets for the next item. The field is nulled directly with the change raised by
            // hand, and focus returns to the search box.
            Clear();
            selectItem = null;
            OnPropertyChanged(nameof(SelectItem));
            EntryItem = "";
            EntryItemVisible = true;
            lineItemPage?.SearchFocus();
        }

        void LoadTotals()
        {
            // Blocks on the line lookup and rebuilds Slslin from the result.
            var lines = Task.Run(async () => await App.ItemRepo.GetSlsLinAsync(SlshdrId)).Result;
            Slslin = new ObservableCollection<SlsLin>(lines);
            double total = 0;
            foreach (var line in lines)
            {
                // On invoices, return lines count against the total. Example: a sale line of
                // 100.00 and a return line of 20.00 give 80.00 on an invoice, but 120.00 on any
                // other type.
                if (line.LineType == 1 && TransactionType == "I")
                    total -= line.ExtPrice;
                else
                    total += line.ExtPrice;
            }
            // Orders sum ordered quantities and other types sum picked ones. Weight always sums
            // GrossWgt.
            TotalCsQty = lines.Sum(l => TransactionType == "O" ? l.CaseOrdQty : l.CasePickQty);
            TotalPcQty = lines.Sum(l => TransactionType == "O" ? l.OrdQty : l.PickQty);
            TotalWeight = lines.Sum(l => l.GrossWgt);
            TotalExtPrice = total;
        }

        public async Task<int> DeleteItem(SlsLin line)
        {
            // Deletes the line and this transaction's SlsSer rows for the item, recalculates the
            // header, reloads totals and returns the repository's delete count.
            int count = App.ItemRepo.DeleteSlsLin(line.SlsLinId);
            await App.ItemRepo.DeleteSlsSerItemFromTransaction(SlshdrId, line.ItemId);
            await App.ItemRepo.SlsHdrRecalc(SlshdrId);
            LoadTotals();
            return count;
        }

        // A scanned barcode is looked up by UPC, then by the chain's item code.
        public async Task ScanBarcode(string barcode)
        {
            Items item = await App.ItemRepo.GetItemByBarcode(barcode);
            // On a miss, an alert is shown and the current entry is left as it was.
            if (item == null)
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "No item found for barcode " + barcode + ".", ErrorOptions.TEXT);
                return;
            }
            // Goes through SelectedItem, so picking mode also loads the order line. Focus then
            // moves to the entry field chosen by the item's deftype.
            SelectedItem(item);
            lineItemPage?.EntryFocus(item.deftype);
        }

        public async Task ItemCategoryChanged(int itemCatId)
        {
            // Reloads the customer's whole par list and keeps only the rows of this category. It
            // dereferences customer, so the transaction must have one.
            DisplayItems = (await App.ItemRepo.GetItemsWithPars(customer.CustomerId)).Where(i => i.ItemCatId == itemCatId).ToList();
            lineItemPage?.AdjustGridHeight();
        }

        async Task NextCategory()
        {
            if (ItemCategories == null || ItemCategories.Count == 0 || DisplayItems == null)
                return;
            // The current category is read from the first shown row, and an empty grid counts as
            // id 0. FindIndex returns -1 when nothing matches, so (−1 + 1) % n gives the first
            // category. With 4 categories, index 3 wraps to (3 + 1) % 4 = 0.
            int current = DisplayItems.Count > 0 ? DisplayItems[0].ItemCatId : 0;
            int index = ItemCategories.FindIndex(c => c.ItemCatId == current);
            await ItemCategoryChanged(ItemCategories[(index + 1) % ItemCategories.Count].ItemCatId);
        }

        // Grid order view: the row's quantities become an order line (or update it).
        public void AddGridItemsToOrder(ItemsDisplay item, int pcs, int cases)
        {
            // The grid's rows may hold only the item's code, name and par: the rest comes from Items.
            var full = items.First(i => i.ItemId == item.ItemId);
            // Whether this transaction already has a line for the item decides between insert and
            // update. First throws if the row's item is not in the loaded list.
            var existing = Task.Run(async () => await App.ItemRepo.GetSlsLinBySlsLinByItem(SlshdrId, item.ItemId)).Result.FirstOrDefault();
            // Overwrites the view model's GrossPrice and CentsOff, the same values the entry
            // fields show.
            SetGrossPrice(item.ItemCode);
            SetCentsOff(item.ItemCode);
            int pieces = (cases * full.CaseCnt) + pcs;
            // Piece-priced items multiply by pieces and weighed items by StdWgt per piece.
            // Example: 2 cases of 12 plus 4 pieces make 28; at 1.50 with no cents off and StdWgt
            // 0.75, ext is 1.50 × 21.0 = 31.50.
            double extPrice = (GrossPrice - CentsOff) * (full.Catch == "E" ? pieces : full.StdWgt * pieces);
            if (existing == null)
            {
                var lines = Task.Run(async () => await App.ItemRepo.GetSlsLinAsync(SlshdrId)).Result;
                int lineNum = lines.Count == 0 ? 1 : lines.Max(l => l.LineNum) + 1;
                // Grid lines are written as non-return lines with no tare, and their stored weight
                // is StdWgt × pieces.
                App.ItemRepo.InsertSlsLin(SlshdrId, item.ItemId, full.LastCost, GrossPrice, extPrice, CentsOff, cases, pcs, full.StdWgt * ((cases * full.CaseCnt) + pcs), 0, false, TransactionType, lineNum, cases > 0 ? "C" : "E", full.Catch == "E" ? "E" : "W", Discount);
            }
            else
            {
                App.ItemRepo.UpdateSlsLin(TransactionType, existing.SlsLinId, extPrice, CentsOff, cases, pcs, full.StdWgt * ((cases * full.CaseCnt) + pcs), GrossPrice, 0, Discount);
            }
            // Blocks until the item's quantities and the header recalculation are saved, so
            // LoadTotals reads the updated lines.
            Task.Run(async () => await App.ItemRepo.SetItemOrdQty(item.ItemId, pcs, cases)).Wait();
            Task.Run(async () => await App.ItemRepo.SlsHdrRecalc(SlshdrId)).Wait();
            LoadTotals();
        }

        public async Task GetGridOrdQty(int itemId)
        {
            var line = (await App.ItemRepo.GetSlsLinBySlsLinByItem(SlshdrId, itemId)).FirstOrDefault();
            // 0 when this transaction has no line for the item; GetGridCaseQty below does the same
            // for cases.
            OrdQty = line?.OrdQty ?? 0;
        }

        public async Task GetGridCaseQty(int itemId)
        {
            var line = (await App.ItemRepo.GetSlsLinBySlsLinByItem(SlshdrId, itemId)).FirstOrDefault();
            CaseQty = line?.CaseOrdQty ?? 0;
        }

        void SwitchOrderView()
        {
            // Toggles between ITEM and GRID and shows the matching view.
            OrderView = OrderView == "ITEM" ? "GRID" : "ITEM";
            ItemViewVisible = OrderView == "ITEM";
            GridViewVisible = OrderView == "GRID";
            CategoryVisible = OrderView == "GRID";
            lineItemPage.SwitchOrderView();
        }

        // Same flow as ReviewViewModel.Print: signature first when the control asks for it.
        public async void Print()
        {
            var control = await App.ItemRepo.GetControlData();
            // Needs at least one control row. Orders never ask for a signature; other types do
            // when SignatureRequired is set, and the signature popup takes over from there.
            if (control[0].SignatureRequired && TransactionType != "O")
            {
                await PopupNavigation.Instance.PushAsync(new SignaturePopup(SlshdrId, TransactionType, lineItemPage, false));
            }
            else
            {
                var answer = await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Attention", "Would you like to print transaction?", 2);
                if (answer)
                {
                    // ProcessingVisible is on while printing. Afterwards the shared print state is
                    // set for a copy and its message count reset, then the app returns to the
                    // transactions list.
                    Processing(true);
                    await MobileAppExercise.Print.PrintTransaction(lineItemPage, SlshdrId, TransactionType);
                    MobileAppExercise.Print.printCopy = true;
                    MobileAppExercise.Print.msgCount = 0;
                    Processing(false);
                    await Shell.Current.GoToAsync("//TransactionsPage");
                }
            }
        }

        // Leaves the transaction. A picked order first shows the lines shipped short.
        public async void Complete()
        {
            if (Picking)
            {
                var lines = await App.ItemRepo.GetSlsLinAsync(SlshdrId);
                // A line is short when it is unpicked or its picked pieces fall below its ordered
                // pieces, with CaseCnt counted as at least 1. Example: ordered 2 cases of 6 plus 1
                // piece makes 13; picked 1 case plus 5 makes 11, so the line is listed.
                UnderShippedItems = new ObservableCollection<SlsLin>(lines.Where(l => l.PickFlag != "Y" || (l.CasePickQty * Math.Max(l.CaseCnt, 1)) + l.PickQty < (l.CaseOrdQty * Math.Max(l.CaseCnt, 1)) + l.OrdQty));
                // Short lines send the user to the review page. When Complete runs with the review
                // page already on top, the order is picked and completed anyway.
                if (UnderShippedItems.Count > 0 && !(lineItemPage.Navigation.NavigationStack.LastOrDefault() is ReviewPage))
                {
                    lineItemPage.GoToReviewPage();
                    return;
                }
                await App.ItemRepo.PickOrder(SlshdrId);
            }
            // Every path that reaches here recalculates the header, completes the transaction with
            // false, and goes home.
            await App.ItemRepo.SlsHdrRecalc(SlshdrId);
            await App.ItemRepo.CompleteTransaction(SlshdrId, false);
            lineItemPage.GoHome();
        }

        // Starts picking the order: order lines are zeroed and flagged unpicked, then the
        // picking page opens.
        public async void Pick()
        {
            // Both updates are awaited before the picking page opens, so it reads lines already
            // reset.
            await App.ItemRepo.UpdateSlsLinBalance(SlshdrId);
            await App.ItemRepo.UpdatePickFlag(SlshdrId);
            lineItemPage.Pick();
        }
    }
}
