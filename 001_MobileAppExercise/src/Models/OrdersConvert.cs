/*
 * Nested classes that give the shape of an order document for Json.NET. Root holds a list of sales
 * headers, each header holds its order lines and an untyped list of payments, and TrxTime mirrors
 * the public properties of a TimeSpan. None of these classes has attributes, so Json.NET binds
 * JSON keys to properties by name, ignoring case when reading.
 */
using System;
using System.Collections.Generic;


namespace MobileAppExercise.Models
{
    public class OrdersConvert
    {
        /// <summary>
        /// One order line with ordered and picked quantities, in units and cases, plus prices,
        /// weights, cost and line metadata.
        /// </summary>
        public class Line
        {
            public int SlsLinId { get; set; }
            public string LineRefNo { get; set; }
            public int ItemId { get; set; }
            public int OrdQty { get; set; }
            public int CaseOrdQty { get; set; }
            public double GrossPrice { get; set; }
            public double CentsOff { get; set; }
            public double Cost { get; set; }
            public double GrossWgt { get; set; }
            public double Tare { get; set; }
            public int PickQty { get; set; }
            public int CasePickQty { get; set; }
            public double ExtPrice { get; set; }
            public string LineType { get; set; }
            public int LineNum { get; set; }
            /// <summary>
            /// UnitType and Reason are typed as object, so Json.NET stores a JSON object there as a
            /// JObject and a JSON scalar as a plain value, with no typing.
            /// </summary>
            public object UnitType { get; set; }
            public string Unit { get; set; }
            public int CaseCnt { get; set; }
            public object Reason { get; set; }
            public string PromoPrcFlag { get; set; }
            public double EstWgt { get; set; }
            public double Retail { get; set; }
        }

        /// <summary>
        /// Every TimeSpan component and total is its own settable property, so nothing checks that
        /// they agree with Ticks.
        /// </summary>
        public class TrxTime
        {
            public long Ticks { get; set; }
            public int Days { get; set; }
            public int Hours { get; set; }
            public int Milliseconds { get; set; }
            public int Minutes { get; set; }
            public int Seconds { get; set; }
            public double TotalDays { get; set; }
            public double TotalHours { get; set; }
            public double TotalMilliseconds { get; set; }
            public double TotalMinutes { get; set; }
            public double TotalSeconds { get; set; }
        }

        public class SlsHdrRoot
        {
            public int SlsHdrId { get; set; }
            public int CustomerId { get; set; }
            public int TruckRteWhseId { get; set; }
            public string RefNo { get; set; }
            /// <summary>
            /// TrxDate and ShipDate are DateTime here, so date strings in the JSON must parse or
            /// deserialization fails.
            /// </summary>
            public DateTime TrxDate { get; set; }
            public TrxTime TrxTime { get; set; }
            public string Type { get; set; }
            public DateTime ShipDate { get; set; }
            public List<Line> Lines { get; set; }
            public List<object> Pmts { get; set; }


        }

        /// <summary>
        /// The top-level object; SlsHdrList stays null when the JSON has no such key.
        /// </summary>
        public class Root
        {
            public List<SlsHdrRoot> SlsHdrList { get; set; }
        }

    }

}
