/*
 * sqlite-net row for a separate ItemsDisplay table. It repeats the Items columns from ItemId
 * through deftype but leaves out SugRet, StartQoh and WgtOH. It adds a category name, total
 * on-hand, order and case quantities, a par level and a customer id. Because it is its own table,
 * nothing in this class keeps its rows in step with Items.
 */
using Newtonsoft.Json;
using SQLite;

namespace MobileAppExercise.Models
{
    [SQLite.Table("ItemsDisplay")]
    public class ItemsDisplay
    {
        /// <summary>
        /// ItemId is the only key, so the table holds at most one row per item whatever customerId
        /// is.
        /// </summary>
        [SQLite.PrimaryKey]
        public int ItemId { get; set; }

        [MaxLength(6), NotNull]
        public string ItemCode { get; set; }

        [MaxLength(40)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [MaxLength(14)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string UPC { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double StdWgt { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double LastCost { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Price1 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Price2 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Price3 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Price4 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Price5 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Price6 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Price7 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Price8 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Price9 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Price10 { get; set; }

        [MaxLength(1)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Catch { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Deviation { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int CaseCnt { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ItemCatId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool TarePerFlag { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double TareWgt { get; set; }

        [MaxLength(1)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string BinLoc { get; set; }

        [MaxLength(3)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string deftype { get; set; }

        /// <summary>
        /// Built on each read from the code and the description, for example "A1: Milk"; it has no
        /// setter.
        /// </summary>
        public string ItemDisplay { get => $"{ItemCode}: {Description}"; }

        /// <summary>
        /// Category is a text column stored beside ItemCatId; nothing here derives one from the
        /// other.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Category { get; set; }

        /// <summary>
        /// totQoh and the quantities below are plain stored integers that stay 0 when unset or
        /// absent from the JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int totQoh { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int OrdQty { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int CaseQty { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Par { get; set; }

        /// <summary>
        /// Json.NET matches member names case-insensitively when reading, so a "CustomerId" key in
        /// the JSON also fills this property.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int customerId { get; set; }

    }
}
