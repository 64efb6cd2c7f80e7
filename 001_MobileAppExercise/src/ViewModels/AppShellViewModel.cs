using System.Collections.Generic;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// The flyout header of the Shell: the company name from the Control row.
    /// </summary>
    public class AppShellViewModel : BaseViewModel
    {
        private string header;

        public AppShellViewModel()
        {
            SetHeader();
        }

        public string Header
        {
            get { return header; }
            set
            {
                header = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reloads the header, e.g. after the settings came from the server.
        /// </summary>
        public async void SetHeader()
        {
            List<Models.Control> control = await App.ItemRepo.GetControlData();

            if (control.Count > 0)
            {
                Header = control[0].Name;
            }
        }
    }
}
