using MobileAppExercise.Models;
using System.Collections.Generic;

namespace MobileAppExercise.ViewModels
{
    public class AdminViewModel : BaseViewModel
    {
        Control settings;

        public AdminViewModel()
        {
            LoadSettings();
        }

        public async void LoadSettings()
        {
            List<Control> c = await App.ItemRepo.GetControlData();

            if (c.Count > 0)
            {
                Settings = c[0];
            }
        }

        public Control Settings
        {
            get => settings;
            set
            {
                settings = value;
                OnPropertyChanged("Settings");
            }
        }
    }
}
