/*
 * sqlite-net row classes for the InvTrx table, both of which Json.NET can also read and write.
 * InvTrx carries only the stored transaction columns. InvTrxDisplay maps onto the same table name
 * and adds item code, description and category for listing. Its TrxDate setter rewrites whatever
 * date string it receives into a short month/day/year form.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace MobileAppExercise.Models
{
    [SQLite.Table("InvTrx")]
    public class InvTrx
    {
        /// <summary>
        /// SQLite assigns this key on insert, and sqlite-net writes the new id back into the
        /// property after Insert, so a caller can read it once the insert returns.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int InvTrxId { get; set; }


        public int ItemId { get; set; }
        public int TruckRteWhseId { get; set; }
        /// <summary>
        /// The date is kept as text, so the stored string comes back exactly as written; only
        /// InvTrxDisplay parses and reformats it.
        /// </summary>
        public string TrxDate { get; set; }
        [MaxLength(1)]
        public string Type { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Qty { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Cost { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Weight { get; set; }
        public int CaseQty { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ToTruckRteWhseId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int InvoiceRef { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Posted { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CW { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double BW { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Price { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PUM { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int PACK { get; set; }
    }

    /// <summary>
    /// sqlite-net maps this class to the same InvTrx table, matching query result columns to
    /// properties by name. ItemCode, Description and Category are not members of InvTrx, so they
    /// are set only when a query returns columns with those names.
    /// </summary>
    [SQLite.Table("InvTrx")]
    public class InvTrxDisplay
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int InvTrxId { get; set; }

        public int ItemId { get; set; }
        [MaxLength(6)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ItemCode { get; set; }
        [MaxLength(40)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
        /// <summary>
        /// The value is rebuilt on each read; for example, code "A1" and description "Milk" give
        /// "A1: Milk", and a null part prints as empty. With no setter, Json.NET writes it out but
        /// never reads it back.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ItemDisplay { get => $"{ItemCode}: {Description}"; }
        public int TruckRteWhseId { get; set; }
        /// <summary>
        /// The field holds the reformatted date, never the raw text passed to the setter.
        /// </summary>
        private string trxDate;
        public string TrxDate { get => trxDate; set
            {
                trxDate = value;
                // DateTime.Parse uses the current culture and throws on null or unparseable text,
                // which aborts the assignment. .Date drops the time, and "MM/dd/yy" gives
                // two-digit month, day and year, with '/' replaced by the culture's date
                // separator.
                trxDate = DateTime.Parse(trxDate).Date.ToString("MM/dd/yy");
           } }
        [MaxLength(1)]
        public string Type { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Qty { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Cost { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Weight { get; set; }
        public int CaseQty { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ToTruckRteWhseId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int InvoiceRef { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Posted { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Category { get; set; }


    }

    }
