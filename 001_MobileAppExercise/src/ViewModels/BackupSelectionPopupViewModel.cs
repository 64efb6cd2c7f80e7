/*
 * Lets the driver pick one backup from the list built at construction and restore it. RestoreData
 * requires a selection, asks for confirmation, runs Backup.RestoreBackup, closes the popup, and
 * reports success only when the restore returned true. BackupFile wraps each backup name with a
 * checked flag, and it converts implicitly to its name wherever a string is needed.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Serilog;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// Lists the database backups and restores the one the driver picks.
    /// </summary>
    public class BackupSelectionPopupViewModel : BaseViewModel
    {
        public BackupSelectionPopupViewModel()
        {
            // The list is read once here; backups created later do not appear until the popup is
            // rebuilt.
            Backups = new ObservableCollection<BackupFile>(Backup.GetBackups().Select(name => new BackupFile { Name = name }));
            CloseCommand = new Command(async () => await PopupNavigation.Instance.PopAsync(true));
            RestoreDataCommand = new Command(async () => await RestoreData());
        }

        public ICommand CloseCommand { get; }
        public ICommand RestoreDataCommand { get; }

        public ObservableCollection<BackupFile> Backups { get; }

        private string selectedBackup;
        public string SelectedBackup
        {
            get
            {
                return selectedBackup;
            }
            set
            {
                selectedBackup = value;
                OnPropertyChanged("SelectedBackup");
            }
        }

        async Task RestoreData()
        {
            // A null or empty selection shows an error and stops before any confirmation is asked.
            if (string.IsNullOrEmpty(SelectedBackup))
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "Please select a backup.", ErrorOptions.TEXT);
                return;
            }

            // A declined confirmation returns without touching the data.
            if (!await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "Restore data from " + SelectedBackup + "?\n\nAll current data will be replaced.", 2))
            {
                return;
            }

            var restored = await Backup.RestoreBackup(SelectedBackup);
            // The popup closes whether or not the restore succeeded; on failure this method shows
            // no message.
            await PopupNavigation.Instance.PopAsync(true);
            if (restored)
            {
                Log.Information("Data restored from {Backup}", SelectedBackup);
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Data restored from " + SelectedBackup + ".", ErrorOptions.TEXT);
            }
        }
    }

    /// <summary>
    /// One backup in the list: its file name and whether its radio button is checked.
    /// </summary>
    public class BackupFile : BaseViewModel
    {
        public string Name { get; set; }

        private bool isChecked;
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Returns the bare file name, so controls that display the object show the name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// A null BackupFile converts to null instead of throwing.
        /// </summary>
        public static implicit operator string(BackupFile backup)
        {
            return backup?.Name;
        }
    }
}
