/*
 * Styles a Syncfusion data grid so headers, selected rows and the current-cell border stay
 * transparent, selected text is black, and all grid lines show.
 */
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace MobileAppExercise.Views
{
    public class SelectionStyle : DataGridStyle
    {
        public SelectionStyle()
        { }

        public override Color GetHeaderBackgroundColor()
        {
            return Color.Transparent;
        }

        public override Color GetSelectionBackgroundColor()
        {
            return Color.Transparent;
        }

        public override Color GetSelectionForegroundColor()
        {
            return Color.Black;
        }

        public override Color GetCurrentCellBorderColor()
        {
            return Color.Transparent;
        }

        public override GridLinesVisibility GetGridLinesVisibility()
        {
            // Stores Both in the inherited GridLinesVisibility property and returns that same
            // value.
            return this.GridLinesVisibility = GridLinesVisibility.Both;
        }
    }
}
