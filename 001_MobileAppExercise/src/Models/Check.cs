namespace MobileAppExercise.Models
{
    /// <summary>
    /// A payment line with its header and customer, as the payment queries return it.
    /// </summary>
    public class Check
    {
        public string RefNo { get; set; }
        public string ShipDate { get; set; }
        public string CustomerCode { get; set; }
        public string Name { get; set; }
        public string DocNo { get; set; }
        public int CheckNum { get; set; }
        public string PayAmt { get; set; }
    }
}
