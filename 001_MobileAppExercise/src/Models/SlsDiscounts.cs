/*
 * Plain record without attributes that pairs a customer with an item's gross price and cents off,
 * tagged with a Refno.
 */
namespace MobileAppExercise.Models
{
    public class SlsDiscounts
    {
        public string Refno { get; set; }
        public string customercode { get; set; }
        public string name { get; set; }
        public string itemcode { get; set; }
        public string description { get; set; }
        public double grossprice { get; set; }
        public double centsoff { get; set; }
    }
}
