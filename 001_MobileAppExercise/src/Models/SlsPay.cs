/*
 * One payment on a sales transaction, stored in the SQLite table SlsPay and tied to its header by
 * SlsHdrId. PayAmt holds the numeric amount and PayAmtDisplay a separately supplied text form;
 * nothing here keeps the two in step.
 */
using SQLite;
using Newtonsoft.Json;

namespace MobileAppExercise.Models
{
    [Table("SlsPay")]
    public class SlsPay
    {
        /// <summary>
        /// sqlite-net's query methods and Json.NET need this parameterless constructor to build
        /// instances.
        /// </summary>
        public SlsPay() { }
        /// <summary>
        /// Sets every field except SlsPayId and originalSlsHdrId. SlsPayId is left at 0 so that
        /// Insert assigns it. originalSlsHdrId is left null and is therefore omitted from JSON.
        /// </summary>
        public SlsPay(int slshdrId, int lineNum, string payType, double payAmt, string docNo, int checkNum, string payAmtDisplay)
        {

            SlsHdrId = slshdrId;
            LineNum = lineNum;
            PayType = payType;
            PayAmt = payAmt;
            DocNo = docNo;
            CheckNum = checkNum;
            PayAmtDisplay = payAmtDisplay;
        }
        [PrimaryKey]
        [AutoIncrement]
        public int SlsPayId { get; set; }
        public int SlsHdrId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int LineNum { get; set; }
        [MaxLength(1)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PayType { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double PayAmt { get; set; }
        [MaxLength(20)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DocNo { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int CheckNum { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PayAmtDisplay { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? originalSlsHdrId { get; set; }
    }
}
