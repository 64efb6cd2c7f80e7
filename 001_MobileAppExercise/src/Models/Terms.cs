/*
 * Payment terms in the SQLite table Terms, keyed by a supplied TermsId. Code is required and at
 * most five characters. Due days, discount days, discount and the COD flag are value types, so
 * they always appear in JSON, even as 0 or false.
 */
using SQLite;
using Newtonsoft.Json;

namespace MobileAppExercise.Models
{
    [Table("Terms")]
    public class Terms
    {
        [PrimaryKey]
        public int TermsId { get; set; }
        [MaxLength(5)]
        [NotNull]
        public string Code { get; set; }
        [MaxLength(31)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int DueDays { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int DiscDays { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Discount { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool COD { get; set; }
    }
}
