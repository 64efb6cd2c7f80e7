/*
 * sqlite-net row for the OpenAR table. It is keyed by a caller-supplied OpenARId and holds a
 * customer id, a reference number, a transaction date and type, and the original and open amounts
 * as doubles.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace MobileAppExercise.Models
{
    [SQLite.Table("OpenAR")]
    public class OpenAR
    {
        [SQLite.PrimaryKey]
        public int OpenARId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int customerId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int refNo { get; set; }
        /// <summary>
        /// This is a DateTime rather than text, so the JSON must hold a date Json.NET can parse;
        /// otherwise deserialization throws.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime trxDate { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string trxType { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double origAmount { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double openAmount { get; set; }

    }
}
