using SQLite;

namespace MobileAppExercise.Models
{
    /// <summary>
    /// SearchId is set by the repository as the highest id plus one.
    /// </summary>
    [Table("SearchHistory")]
    public class SearchHistory
    {
        [PrimaryKey]
        public int SearchId { get; set; }
        public string SearchText { get; set; }
    }
}
