/*
 * One sales transaction header, stored as a row of the SQLite table SlsHdr through sqlite-net
 * attributes and exchanged as JSON through Json.NET. SlsLin and SlsPay each carry an SlsHdrId
 * field that names this key. The null-ignore setting acts only on the strings, Signature and the
 * int?/double? fields. Ints and doubles such as TrxBalance, Void or Locked are always written, as
 * 0 when unset.
 */
using System;
using SQLite;
using Newtonsoft.Json;

namespace MobileAppExercise.Models
{
    [Table("SlsHdr")]
    public class SlsHdr
    {
        /// <summary>
        /// Stays 0 on a new header; sqlite-net's Insert writes back the value SQLite assigns.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int SlsHdrId { get; set; }
        public int CustomerId { get; set; }
        [MaxLength(1)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }
        /// <summary>
        /// The unique index makes a second insert with an equal RefNo fail, though SQLite allows
        /// several rows whose RefNo is NULL.
        /// </summary>
        [Unique]
        public string RefNo { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ShipDate { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TrxDate { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TrxTime { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double TrxBalance { get; set; }
        [MaxLength(1)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PrtFlag { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int SalesmanId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int DeptId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int TruckRteWhseId { get; set; }
        [MaxLength(25)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PO { get; set; }
        [MaxLength(80)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Comments { get; set; }
        [MaxLength(5)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Complete { get; set; }
        /// <summary>
        /// Stored as a blob column; Json.NET writes a byte array as a base64 string.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public byte[] Signature { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Locked { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Source { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Void { get; set; }
        /// <summary>
        /// Nullable, so unlike the other int fields it is omitted from JSON when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? originalSlsHdrId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Discount { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int surchargeId { get; set; }

        /// <summary>
        /// surchargeAmt and surchargePct are nullable, so each is dropped from JSON while unset;
        /// surchargeId is not.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? surchargeAmt { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? surchargePct { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Editing { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ShipAllFlag { get; set; }
    }
}
