/*
 * One sort option: its key, display text and whether it is selected.
 */
namespace MobileAppExercise.Models
{
    public class Sort
    {
        public string SortBy { get; set; }
        public string SortByText { get; set; }
        public bool isSelected { get; set; }
    }
}
