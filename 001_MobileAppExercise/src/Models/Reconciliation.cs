/*
 * Cash count with whole-number counts for each bill size, coin and check amounts, a total, and one
 * expense label with its amount.
 */
namespace MobileAppExercise.Models
{
    public class Reconciliation
    {
        public int Hundreds { get; set; }
        public int Fifties { get; set; }
        public int Twenties { get; set; }
        public int Tens { get; set; }
        public int Fives { get; set; }
        public int Ones { get; set; }
        public double Coins { get; set; }
        public double Checks { get; set; }
        /// <summary>
        /// Total is stored as set, not computed from the other fields.
        /// </summary>
        public double Total { get; set; }
        public string Expense { get; set; }
        public double ExpenseAmount { get; set; }

   
    }
}
