using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// Backs the Inventory hub. The page is kept because printing the journal disables and
    /// re-enables it.
    /// </summary>
    public class InventoryLandingPageViewModel : BaseViewModel
    {
        public Views.InventoryLandingPage page;
        bool processing;
        bool dockInterfaceVisible;
        double opacity;
        string status;

        public InventoryLandingPageViewModel(Views.InventoryLandingPage page)
        {
            this.page = page;
            Process(false);

            // The buttons' Clicked handlers open the pages, so these commands do nothing more.
            TransactionsCommand = new Command(_ => { });
            TransfersCommand = new Command(_ => { });

            PostCommand = new Command(_ =>
            {
                Post();
            });

            Init();
        }

        /// <summary>
        /// The dock file is named after the customer code, so the Dock Interface button shows
        /// once the device has one.
        /// </summary>
        public async void Init()
        {
            List<Control> control = await App.ItemRepo.GetControlData();
            DockInterfaceVisible = control.Count > 0 && !string.IsNullOrEmpty(control[0].CustCode);
        }

        /// <summary>
        /// Shows or hides the busy overlay and dims the buttons behind it.
        /// </summary>
        public void Process(bool on)
        {
            Processing = on;
            Opacity = on ? 0.5 : 1.0;
        }

        public ICommand TransactionsCommand { get; }
        public ICommand TransfersCommand { get; }
        public ICommand PostCommand { get; }

        private async void Post()
        {
            List<InvTrxDisplay> inventory = await App.ItemRepo.GetAllInventoryDisplay();
            if (inventory.Count > 0)
            {
                // Physical counts replace the truck's quantities, so the adjustments they cause
                // are shown first.
                if (inventory.Find(x => x.Type == "P") != null)
                {
                    await PopupNavigation.Instance.PushAsync(new AdjustmentsPopup(this), true);
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new InvPrintSequencePopup(this), true);
                }
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "There are no inventory transactions on device.", ErrorOptions.TEXT);
            }
        }

        public bool Processing
        {
            get
            {
                return processing;
            }
            set
            {
                processing = value;
                OnPropertyChanged("Processing");
            }
        }
        public bool DockInterfaceVisible
        {
            get
            {
                return dockInterfaceVisible;
            }
            set
            {
                dockInterfaceVisible = value;
                OnPropertyChanged("DockInterfaceVisible");
            }
        }
        public double Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                opacity = value;
                OnPropertyChanged("Opacity");
            }
        }
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }
    }
}
