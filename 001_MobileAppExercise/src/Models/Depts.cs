/*
 * SQLite department row keyed by its string DeptId, with a printable Name.
 */
using SQLite;

namespace MobileAppExercise.Models
{
    [Table("Depts")]
    public class Depts
    {
        [PrimaryKey]
        public string DeptId { get; set; }
        public string Name { get; set; }
    }
}
