/*
 * Plain report entry with a numeric id, a name, an image source string and a description.
 */
namespace MobileAppExercise.Models
{
    public class Reports
    {
        public int ReportID { get; set; }
        public string ReportName { get; set; }
        public string ReportImageSource { get; set; }
        public string ReportDescription { get; set; }

    }
}
