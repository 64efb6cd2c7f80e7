/*
 * Display row for open order lines. It carries the item code and description, a reference number,
 * the customer code and name, the ship date, and case and unit order quantities. The ShipDate
 * setter reparses its input and stores it with a four-digit year.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace MobileAppExercise.Models
{

    /// <summary>
    /// No property carries PrimaryKey, so sqlite-net can read these rows but cannot update or
    /// delete them by key.
    /// </summary>
    [Table("OpenOrderDisplay")]
    public class OpenOrderDisplay
    {
        public string ItemCode { get; set; }
        public string Description { get; set; }

        public int RefNo { get; set; }
        public string CustomerCode { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// JsonProperty makes Json.NET include this private field as well, under the name shipDate,
        /// alongside ShipDate.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        private string shipDate;
        public string ShipDate
        {
            get => shipDate; set
            {
                shipDate = value;
                // DateTime.Parse follows the current culture and throws on null or bad text; .Date
                // drops the time before formatting.
                shipDate = DateTime.Parse(shipDate).Date.ToString("MM/dd/yyyy");
            }
        }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int CaseOrdQty { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int OrdQty { get; set; }
    }



}
