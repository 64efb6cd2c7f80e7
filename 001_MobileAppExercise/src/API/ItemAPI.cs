/*
 * Plain Json.NET targets for an item feed. Root holds the list found under an ItemAPI key, and
 * each ItemAPI is one item with its last cost, ten price levels, catch settings and weight
 * settings. Properties are matched to JSON keys by name. upc is typed as object, so any JSON type
 * fits there, and stdWgt is nullable, so a missing value stays null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MobileAppExercise.API
{
    public class ItemAPI
    {
        public string itemCode { get; set; }
        public object upc { get; set; }
        public string description { get; set; }
        public double lastCost { get; set; }
        public double price1 { get; set; }
        public double price2 { get; set; }
        public double price3 { get; set; }
        public double price4 { get; set; }
        public double price5 { get; set; }
        public double price6 { get; set; }
        public double price7 { get; set; }
        public double price8 { get; set; }
        public double price9 { get; set; }
        public double price10 { get; set; }
        public string catchType { get; set; }
        public double deviation { get; set; }
        public bool tarePerFlag { get; set; }
        public double? stdWgt { get; set; }
        public int caseCnt { get; set; }
        public string itemCatId { get; set; }
        public string defType { get; set; }
    }

    public class Root
    {
        public List<ItemAPI> ItemAPI { get; set; }
    }
}
