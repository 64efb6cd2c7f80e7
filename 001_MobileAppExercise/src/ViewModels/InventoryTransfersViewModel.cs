using MobileAppExercise.Models;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// Backs the transfer entry page: one transfer-in or transfer-out line, new or edited, entered
    /// as the inventory line entry page enters its lines.
    /// </summary>
    public class InventoryTransfersViewModel : InventoryLineItemViewModel
    {
        public InventoryTransfersViewModel(Views.InventoryTransferPage page) : base(page)
        {
        }

        public InventoryTransfersViewModel(Views.InventoryTransferPage page, string trxDate, string type, int invoiceRef, InvTrxDisplay invItem, Items editingItem)
            : base(page, trxDate, type, invoiceRef, invItem, editingItem)
        {
        }
    }
}
