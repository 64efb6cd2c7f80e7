/*
 * Display form of a sales header. Through its Table attribute it maps to the same SlsHdr table as
 * SlsHdr, so the two share column names. Besides the header columns it carries customer code and
 * name, plus lists of lines, payments and lines to insert. Its setters normalize on write:
 * ShipDate is reduced to a date string and TrxBalance becomes an unsigned currency string, so
 * reading either back can differ from the value assigned.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Newtonsoft.Json;

namespace MobileAppExercise.Models
{
    [Table("SlsHdr")]
    public class SlsHdrDisplay
    {
        [PrimaryKey]
        [AutoIncrement]
        public int SlsHdrId { get; set; }
        public int CustomerId { get; set; }
        [MaxLength(1)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }
        public string CustomerCode { get; set; } 
        public string Name { get; set; }
        public string RefNo { get; set; }
        /// <summary>
        /// Backing store for ShipDate, holding the normalized text once a non-empty value is set.
        /// </summary>
        private string shipDate;

        /// <summary>
        /// Child lines in their stored SlsLin form; InsertLines below uses the slimmer
        /// SlsLinDisplay form instead.
        /// </summary>
        public List<SlsLin> Lines { get; set; }
        public List<SlsPay> Pmts { get; set; }

        public List<SlsLinDisplay> InsertLines { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ShipDate
        {
            get
            {
                return this.shipDate; 
            }
            set
            {
                shipDate = value;
                // Parses with the current culture and keeps only month, day and four-digit year;
                // the slash becomes the culture's date separator. Null or empty input is kept as
                // it is; unparsable input throws.
                if (!string.IsNullOrEmpty(shipDate))
                    this.shipDate = DateTime.Parse(shipDate).Date.ToString("MM/dd/yyyy");
            }
        }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TrxDate { get; set; }
        public string TrxTime { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Complete { get; set; }
        /// <summary>
        /// The attribute makes Json.NET include this private field as well as the public TrxBalance
        /// property.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        private string trxBalance;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TrxBalance
        {
            get
            {
                return this.trxBalance;
            }
            // Takes the absolute value and formats it as currency in the current culture: "-12.5"
            // gives "$12.50" under a US culture. Convert.ToDecimal turns a null string into 0,
            // which gives "$0.00", and non-numeric text throws FormatException.
            set
            {
                trxBalance= string.Format("{0:C}", Math.Abs(Convert.ToDecimal(value)));
                if (trxBalance == null || trxBalance == "$NULL")
                {
                    trxBalance = "";
                }
            }
        }
        [MaxLength(1)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PrtFlag { get; set; }
        [MaxLength(25)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PO { get; set; }
        [MaxLength(80)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Comments { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Locked { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Source { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Void { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ShipAllFlag { get; set; }
    }
}
