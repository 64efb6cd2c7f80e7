/*
 * sqlite-net row for the Reason table. It holds a caller-supplied ReasonId key, a required code of
 * up to 10 characters, a description, an UpdateInventory flag and a RowVersion string.
 */
using Newtonsoft.Json;
using SQLite;

namespace MobileAppExercise.Models
{
    [SQLite.Table("Reason")]
    public class Reason
    {
        [SQLite.PrimaryKey]
        public int ReasonId { get; set; }

        [MaxLength(10), NotNull]
        public string ReasonCode { get; set; }

        [MaxLength(25)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        /// <summary>
        /// sqlite-net stores the flag as an integer column holding 0 or 1.
        /// </summary>
        [NotNull]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool UpdateInventory { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string RowVersion { get; set; }
    }
}
