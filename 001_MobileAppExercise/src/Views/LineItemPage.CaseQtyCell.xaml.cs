/*
 * Builds a cell holding one numeric entry that edits a row's CaseQty and passes focus and
 * completion events to the page's handlers.
 */
using Xamarin.Forms;

namespace MobileAppExercise.Views
{
    public partial class LineItemPage : ContentPage
    {
        private ViewCell CreateCaseQtyCell()
        {
            CustomEntry gridCaseEntry = new CustomEntry
            {
                StyleId = "gridCaseEntry",
                FontSize = 14,
                Keyboard = Keyboard.Numeric,
                WidthRequest = 35,
                Margin = new Thickness(0),
                IsTabStop = true
            };
            // Entry text binds two-way by default, so typed values write back to CaseQty on the
            // cell's binding context.
            gridCaseEntry.SetBinding(Entry.TextProperty, "CaseQty");
            gridCaseEntry.Focused += gridCaseEntry_Focused;
            gridCaseEntry.Completed += GridEntry_Completed;

            return new ViewCell { View = gridCaseEntry };
        }
    }
}
