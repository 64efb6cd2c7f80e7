/*
 * sqlite-net row for the Promotions table. It links a chain id and an item id to a start and end
 * date, both stored as text, plus a price, cents off, a suggested retail price and a show-cents
 * flag.
 */
using Newtonsoft.Json;
using SQLite;

namespace MobileAppExercise.Models
{
    [SQLite.Table("Promotions")]
    public class Promotions
    {
        /// <summary>
        /// SQLite assigns this key on insert.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int chainPromoId { get; set; }
        public int chainId { get; set; }
        public int itemId { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
        /// <summary>
        /// price and centsOff are nullable, so when unset they stay null and, because of
        /// NullValueHandling.Ignore, are left out of JSON output.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? price { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? centsOff { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double sugRetail { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string showCentsFlag { get; set; }
        /// <summary>
        /// startDate_conv and endDate_conv are separate text columns; nothing here derives them
        /// from startDate or endDate.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string startDate_conv { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string endDate_conv { get; set; }
    }
}
