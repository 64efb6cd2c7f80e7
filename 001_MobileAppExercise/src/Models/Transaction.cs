/*
 * Holds a chosen type and a fixed public array of four type labels.
 */
using System;

namespace MobileAppExercise.Models
{
    public class Transaction
    {
        public string Type { get; set; }
        public string[] TypeArray = { "Order", "Invoice", "Return", "Payment" };
    }
}
