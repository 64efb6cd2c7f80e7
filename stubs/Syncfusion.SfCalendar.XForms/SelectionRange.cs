// Stand-in for Syncfusion.SfCalendar.XForms (SfCalendar): the app uses no calendar control, only
// SelectionRange as a start/end date pair.
using System;

namespace Syncfusion.SfCalendar.XForms
{
    public class SelectionRange
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }
}
