/*
 * Per-truck item totals in the SQLite table TruckItem, pairing truckId and truckCode with itemId
 * and itemCode. No column is marked as primary key, so sqlite-net cannot update or delete these
 * rows by object.
 */
using SQLite;
using Newtonsoft.Json;

namespace MobileAppExercise.Models
{
    [Table("TruckItem")]
    public class TruckItem
    {
        public int truckId { get; set; }
        [MaxLength(5)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string truckCode { get; set; }
        public int itemId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int totQoh { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double totWeight { get; set; }
        [MaxLength(6)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string itemCode { get; set; }
    }
}
