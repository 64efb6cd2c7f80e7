/*
 * SQLite table Salesmen keyed by a caller-supplied SalesmanId, since the key is not autoincrement.
 * Code and Initials are NOT NULL, and a null Name is left out of JSON.
 */
using SQLite;
using Newtonsoft.Json;

namespace MobileAppExercise.Models
{
    [Table("Salesmen")]
    public class Salesmen
    {
        [PrimaryKey]
        public int SalesmanId { get; set; }
        [MaxLength(3)]
        [NotNull]
        public string Code { get; set; }
        [MaxLength(5)]
        [NotNull]
        public string Initials { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [MaxLength(50)]
        public string Name { get; set; }

        
    }
}
