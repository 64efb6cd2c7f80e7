/*
 * Holder for a single payment type string, with no database or JSON attributes.
 */
using System;

namespace MobileAppExercise.Models
{
    public class PaymentType
    {
        public string Type { get; set; }
    }

}
