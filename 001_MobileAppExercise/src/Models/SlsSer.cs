/*
 * One scanned unit recorded against a sales transaction and an item, with barcode, UPC, weight,
 * sell-by text and serial or lot. It has no Table attribute, so sqlite-net names its table after
 * the class. The parameterless constructor lets sqlite-net and Json.NET build instances; the other
 * fills every field.
 */
using Newtonsoft.Json;
using SQLite;

namespace MobileAppExercise.Models
{
    public class SlsSer
    {
        public SlsSer() { }
        /// <summary>
        /// The piece fields are optional: new SlsSer(5, 12, code, upc, 2.5, sellBy, lot) leaves
        /// PcQty at 0 and PcWgt at 0.0. SlsSerId stays 0 until Insert fills it.
        /// </summary>
        public SlsSer(int slshdrId, int itemId, string barcode, string upc, double weight, string sellBy, string serialAndLot, int pcqty=0, double pcwgt=0)
        {
            
            SlsHdrId= slshdrId;
            ItemId= itemId;
            Barcode= barcode;
            UPC= upc;
            Weight= weight;
            SellBy= sellBy;
            SerialAndLot = serialAndLot;
            PcQty= pcqty;
            PcWgt= pcwgt;
        }

        [PrimaryKey]
        [AutoIncrement]
        public int SlsSerId { get; set; }

        /// <summary>
        /// NotNull adds a column constraint only; an int can never be null, so an unset value is
        /// stored as 0.
        /// </summary>
        [NotNull]
        public int SlsHdrId { get; set; }

        [NotNull]
        public int ItemId { get; set; }

        [MaxLength(100)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Barcode { get; set; }

        [MaxLength(11)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string UPC { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Weight { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SellBy { get; set; }

        [MaxLength(50)]
        [JsonProperty(NullValueHandling =NullValueHandling.Ignore)]
        public string SerialAndLot { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int PcQty { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double PcWgt { get; set; }
    }
}
