/*
 * SQLite customer row, also read and written as JSON through Newtonsoft. The draft printer uses
 * Name, Address, City, State, Zip and Phone1 under both Ship To and Bill To. TermsId and DeptId
 * drive lookups for the header band, Vendor is printed beside them, and ChainId finds the chain
 * and its item codes. Discount, VolumeDisc and surchargeId feed the totals block.
 */
using Newtonsoft.Json;
using SQLite;

namespace MobileAppExercise.Models
{
    /// <summary>
    /// CustomerId is supplied by the server. ChainName is a stored column that the customer list
    /// fills from Chains.Name.
    /// </summary>
    [Table("Customers")]
    public class Customers
    {
        [PrimaryKey]
        public int CustomerId { get; set; }
        /// <summary>
        /// SQLite rejects an insert or update that leaves CustomerCode null.
        /// </summary>
        [NotNull]
        public string CustomerCode { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone1 { get; set; }
        public string custEmail1 { get; set; }
        public string Comments { get; set; }
        public string Vendor { get; set; }
        public double Balance { get; set; }
        /// <summary>
        /// Read as a percentage: 2 takes 2% of net sales on the draft.
        /// </summary>
        public double Discount { get; set; }
        public bool VolumeDisc { get; set; }
        public int ChainId { get; set; }
        public string ChainName { get; set; }
        public int TermsId { get; set; }
        public int SlsmanId { get; set; }
        /// <summary>
        /// With NullValueHandling.Ignore, a null surchargeId is left out of the JSON output and a
        /// JSON null is not assigned; the nullable type lets a customer have no surcharge.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? surchargeId { get; set; }
        public string DeptId { get; set; }
        public bool PrtBal { get; set; }
        public string PrtInvoice2x { get; set; }
        public bool Dex { get; set; }
        public string DexVersion { get; set; }
        public string DunsNo { get; set; }
        public string RecLoc { get; set; }
        public string SupLoc { get; set; }
        public string CommId { get; set; }
        public int PriceLevel { get; set; }
    }
}
