/*
 * Code-behind for a page listing reports. It creates and binds a ReportsViewModel, passing the
 * page itself. Selecting a report with ID 5 prints inventory status straight away. Any other ID
 * opens an options popup that is given the view model and that report ID.
 */
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.ViewModels;
using System;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportsLandingPage : ContentPage
    {
        public ReportsViewModel viewModel;
        public ReportsLandingPage()
        {
            InitializeComponent();
            // The same view model instance is kept in the field so that the selection handler can
            // pass it to the printing code and to the popup.
            BindingContext = viewModel = new ReportsViewModel(this);
            ReportsListView.SelectedItems.Clear();
        }
        private async void ReportsListView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {

            int select_index = ReportsListView.DataSource.DisplayItems.IndexOf(this.ReportsListView.SelectedItem);

            int reportId = ((Reports)this.ReportsListView.SelectedItem).ReportID;

            if (reportId == 5)
            {
                await Print.PrintInventoryStatus(this, viewModel);
            }
            else
            {

            await PopupNavigation.Instance.PushAsync(
                new MobileAppExercise.PopupViews.RptOptionsPopup(viewModel, ((Reports)this.ReportsListView.SelectedItem).ReportID), true);

            }
            // Clearing the selection after handling means that tapping the same report again
            // counts as a new selection.
            ReportsListView.SelectedItem = null;
        }


    }
}
