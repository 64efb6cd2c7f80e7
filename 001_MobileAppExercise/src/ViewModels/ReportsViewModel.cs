/*
 * Supplies the fixed list of reports offered on the reports landing page. The list is built once
 * in the constructor, and each entry carries the id that decides how that report is run. The page
 * reference is kept public for the page's own use.
 */
using MobileAppExercise.Models;
using MobileAppExercise.Views;
using System.Collections.ObjectModel;

namespace MobileAppExercise.ViewModels
{
    public class ReportsViewModel : BaseViewModel
    {
        public ReportsLandingPage page;
        ObservableCollection<Reports> reports;

        public ReportsViewModel(ReportsLandingPage page)
        {
            this.page = page;

            // Report ids: 1 and 2 ask for a date range in RptOptionsPopup, 5 prints directly.
            Reports = new ObservableCollection<Reports>
            {
                new Reports() { ReportID = 1, ReportName = "Open Orders by Item", ReportImageSource = "reports_icon.png", ReportDescription = "Open orders for a ship date range, sorted by item." },
                new Reports() { ReportID = 2, ReportName = "Open Orders by Customer", ReportImageSource = "reports_icon.png", ReportDescription = "Open orders for a ship date range, sorted by customer." },
                new Reports() { ReportID = 5, ReportName = "Inventory Status", ReportImageSource = "reports_icon.png", ReportDescription = "Truck inventory on hand for each item." }
            };
        }

        /// <summary>
        /// Raises a change notification when the whole collection is replaced. Edits inside the
        /// collection notify through ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Reports> Reports
        {
            get => reports;
            set
            {
                reports = value;
                OnPropertyChanged("Reports");
            }
        }
    }
}
