/*
 * Wraps one utilityCode string; no persistence or JSON attributes apply.
 */
namespace MobileAppExercise.Models
{
    public class Utility
    {
        public string utilityCode { get; set; }
    }
}
