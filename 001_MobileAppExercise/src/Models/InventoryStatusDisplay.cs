/*
 * Plain display row for inventory status: item code, description, case count, standard weight, and
 * total quantity and weight.
 */
namespace MobileAppExercise.Models
{
    public class InventoryStatusDisplay
    {
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public int CaseCnt { get; set; }
        public double StdWgt { get; set; }
        public int TotQoh { get; set; }
        public double TotWgt { get; set; }
    }
}
