/*
 * sqlite-net row for the ItemPricing table. It holds a NetPrice alongside the numeric ids and the
 * code strings of a customer and an item, and all four of those identifying members are declared
 * NotNull.
 */
using Newtonsoft.Json;
using SQLite;

namespace MobileAppExercise.Models
{
    [SQLite.Table("ItemPricing")]
    public class ItemPricing
    {
        [SQLite.PrimaryKey, NotNull]
        public int CustomerId { get; set; }

        [MaxLength(14), NotNull]
        public string CustomerCode { get; set; }

        [SQLite.PrimaryKey, NotNull]
        public int ItemId { get; set; }

        [MaxLength(6), NotNull]
        public string ItemCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double NetPrice { get; set; }
    }
}
