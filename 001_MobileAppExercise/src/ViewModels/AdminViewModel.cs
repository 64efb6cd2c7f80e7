/*
 * Loads the first Control row into Settings when the view model is created. If the table is empty,
 * Settings stays null, and any later row is ignored.
 */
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
            List<Control> controls = await App.ItemRepo.GetControlData();

            if (controls.Count > 0)
            {
                Settings = controls[0];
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
