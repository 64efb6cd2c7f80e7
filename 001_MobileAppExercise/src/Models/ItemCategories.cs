/*
 * sqlite-net row for the ItemCategories table. ItemCatId is supplied by the caller because it has
 * no AutoIncrement, and CatCode is declared not null, so inserting a null code fails.
 */
using Newtonsoft.Json;
using SQLite;

namespace MobileAppExercise.Models
{
    [SQLite.Table("ItemCategories")]
    public class ItemCategories
    {
        [SQLite.PrimaryKey]
        public int ItemCatId { get; set; }

        [MaxLength(5), NotNull]
        public string CatCode { get; set; }

        [MaxLength(30)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
    }




}
