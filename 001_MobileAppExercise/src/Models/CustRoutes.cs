using SQLite;

namespace MobileAppExercise.Models
{
    /// <summary>
    /// A customer's stop on the route for one day of the week (dow is the day's name).
    /// </summary>
    [Table("CustRoutes")]
    public class CustRoutes
    {
        [PrimaryKey, AutoIncrement]
        public int custRouteId { get; set; }
        public int customerId { get; set; }
        public string dow { get; set; }
        public int stopNum { get; set; }
    }
}
