/*
 * One sales line, stored as a row of the SQLite table SlsLin and exchanged as a Json.NET object.
 * It is linked to its header by SlsHdrId and to an item by ItemId. Quantities are ints, while
 * prices, weights, costs and yields are doubles. ItemDisplay derives a label from ItemCode and
 * Description. SlsLinDisplay is a slimmer copy holding only the key, quantity, price, weight and
 * reason fields, without item text.
 */
using SQLite;
using Newtonsoft.Json;

namespace MobileAppExercise.Models
{
    [Table("SlsLin")]
    public class SlsLin
    {
        /// <summary>
        /// Left at 0 on a new line; sqlite-net's Insert writes the SQLite-assigned value back.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int SlsLinId { get; set; }
        /// <summary>
        /// No foreign-key attribute, so SQLite does not check that the header exists, and deleting
        /// a header leaves its lines in place.
        /// </summary>
        public int SlsHdrId { get; set; }
        public int ItemId { get; set; }
        public int LineType { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int LineNum { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double GrossPrice { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int OrdQty { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int CaseOrdQty { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double CentsOff { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Cost { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int CasePickQty { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int PickQty { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int CaseCnt { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double GrossWgt { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double EstWgt { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double ExtPrice { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Tare { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ReasonId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ItemCode { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Unit { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string UnitType { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Retail { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PickFlag { get; set; }
        /// <summary>
        /// Computed on each read and has no setter, so Json.NET writes it but never reads it back.
        /// ItemCode "A1" with Description "Ham" gives "A1: Ham"; a null Description gives "A1: ".
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ItemDisplay => $"{ItemCode}: {Description}";
        /// <summary>
        /// An int here, while SlsHdr.Discount is a double.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Discount { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double YieldPrice { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double ExtYield { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PromoPrcFlag { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PromoShowCents { get; set; }
        /// <summary>
        /// Nullable, so unlike the other int fields it is omitted from JSON when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? originalSlsHdrId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int promptFlag { get; set; }
    }
    /// <summary>
    /// Has no Table attribute, so sqlite-net would use the class name as its table name. With no
    /// Json.NET attributes, every property is written, zeros included.
    /// </summary>
    public class SlsLinDisplay
    {
        [PrimaryKey]
        [AutoIncrement]
        public int SlsLinId { get; set; }
        public int SlsHdrId { get; set; }
        public int ItemId { get; set; }
        public int LineType { get; set; }
        public double GrossPrice { get; set; }
        public int OrdQty { get; set; }
        public int CaseOrdQty { get; set; }
        public double CentsOff { get; set; }
        public double Cost { get; set; }
        public int CasePickQty { get; set; }
        public int PickQty { get; set; }
        public double GrossWgt { get; set; }
        public double ExtPrice { get; set; }
        public double Tare { get; set; }
        public int ReasonId { get; set; }
    }

}
