/*
 * SQLite table Surcharges keyed by a supplied surchargeId. Each surcharge has a code, a name, a
 * fixed amount, a percentage and a flag for returns. SlsHdr has a surchargeId plus nullable amount
 * and percentage fields with matching names.
 */
using SQLite;
using Newtonsoft.Json;

namespace MobileAppExercise.Models
{
    [Table("Surcharges")]
    public class Surcharges
    {
        [PrimaryKey]
        public int surchargeId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string surchargeCode { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string surchargeName { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double surchargeAmt { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double surchargePct { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool surchargeOnReturns { get; set; }
    }
}
