/*
 * Loads the app's stored control settings into bindable properties for a settings screen and saves
 * edits back. Init copies the first stored control row into TruckCode, the two toggles,
 * SelectedIndex and PrinterButtonText. SaveSettings reads those properties back and either updates
 * that first row or inserts a new one. On success it also copies the values into the application's
 * persisted properties and tells the page. A "SettingsLoaded" message from SyncViewModel reloads
 * all control rows into ControlList.
 */
using MobileAppExercise.Models;
using MobileAppExercise.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Zebra.Sdk.Printer.Discovery;

namespace MobileAppExercise.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Must be assigned before a save succeeds, because SaveSettings calls its Saved method
        /// after storing the values.
        /// </summary>
        public SettingsView page;
        ObservableCollection<string> orderView;
        /// <summary>
        /// Get-only and created once, so bindings keep seeing the same collection as items are
        /// added or removed.
        /// </summary>
        public ObservableCollection<DiscoveredPrinter> DiscoveredPrinterList { get; } = new ObservableCollection<DiscoveredPrinter>();
        string selectedView;
        int selectedIndex;
        bool toggled;
        bool printLogoToggled;
        ObservableCollection<Control> controlList;
        Control control;
        string truckCode;
        string printerButtonText;
        DiscoveredPrinter highlightedPrinter;
        
        bool isPrinterListRefreshing;
        bool isSelectingPrinter;

        public SettingsViewModel()
        {
            // The order of these entries matters: Init maps "ITEM" to index 0 and anything else to
            // index 1, and SaveSettings compares against the "Item View" text.
            OrderView = new ObservableCollection<string>();
            OrderView.Add("Item View");
            OrderView.Add("Grid View");
            SaveSettingsCommand = new Command((e) => SaveSettings());

            // When a sync reports that settings were loaded, the control rows are read again. Wait
            // blocks the sending thread until ControlList has been replaced.
            MessagingCenter.Subscribe<SyncViewModel, string>(this, "SettingsLoaded", (sender, arg) =>
            {
                Task.Run(async () =>
                {
                    List<Control> controls = await App.ItemRepo.GetControlData();
                    ControlList = new ObservableCollection<Control>(controls);
                }).Wait();
            });
        }

        /// <summary>
        /// Does nothing when no control row exists, so the properties keep their current values.
        /// For example, a stored OrderView of "GRID", or any value other than "ITEM", gives
        /// SelectedIndex 1.
        /// </summary>
        public async void Init()
        {
            List<Control> controls = await App.ItemRepo.GetControlData();

            if (controls.Count > 0)
            {
                Control = controls[0];
                TruckCode = Control.TruckCode;
                Toggled = Control.SignatureRequired;
                PrintLogoToggled = Control.PrintLogo;
                if (controls[0].OrderView == "ITEM")
                {
                    SelectedIndex = 0;
                }
                else
                {
                    SelectedIndex = 1;
                }
                // A null or empty MacAddress counts as unpaired; otherwise the stored address is
                // shown on a second line of the button text.
                if (controls[0].MacAddress == null || controls[0].MacAddress == "")
                {
                    PrinterButtonText = "Connect Printer";
                }
                else
                {
                    PrinterButtonText = "Paired to printer:\r\n" + controls[0].MacAddress;
                }
            }
        }


        public ICommand SaveSettingsCommand { get; }
        /// <summary>
        /// Being async void, callers cannot await it. Every failure, including exceptions from the
        /// repository, ends in an error alert rather than propagating.
        /// </summary>
        public async void SaveSettings()
        {
            try
            {
                Control control = new Control();
                // App.TruckCode takes the new value here, before the repository call, so it
                // changes even when the save then fails.
                App.TruckCode = control.TruckCode = TruckCode;
                control.SignatureRequired = Toggled;
                control.PrintLogo = PrintLogoToggled;
                int result;
                List<Control> controls = await App.ItemRepo.GetControlData();
                string view;

                // Any other SelectedView, including null, is stored as "GRID".
                if (SelectedView == "Item View")
                {
                    view = "ITEM";
                }
                else
                {
                    view = "GRID";
                }

                if (controls.Count > 0)
                {
                    // Reusing the stored row keeps fields this method does not set, such as
                    // MacAddress. Only the truck code, the two flags and the order view are
                    // overwritten.
                    control = controls[0];
                    control.TruckCode = TruckCode;
                    control.SignatureRequired = Toggled;
                    control.PrintLogo = PrintLogoToggled;
                    control.OrderView = view;

                    result = await App.ItemRepo.UpdateControlAsync(control);
                }
                else
                {
                    // With no stored row, the new Control carries the values set above plus the
                    // order view.
                    control.OrderView = view;
                    result = await App.ItemRepo.InsertControlAsync(control);
                }

                // A positive result counts as success; zero or less shows the error alert and
                // skips persisting the properties.
                if (result > 0)
                {
                    // These keys mirror the saved row in the application's property dictionary,
                    // and SavePropertiesAsync writes them to storage.
                    Application.Current.Properties["truckCode"] = TruckCode;
                    Application.Current.Properties["signatureRequired"] = Toggled;
                    Application.Current.Properties["printLogo"] = PrintLogoToggled;
                    Application.Current.Properties["orderView"] = view;
                    await Application.Current.SavePropertiesAsync();
                    await DependencyService.Get<IDisplayAlert>()?.DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Your settings have been saved.", ErrorOptions.TEXT);
                    page.Saved();
                }
                else
                {
                    await DependencyService.Get<IDisplayAlert>()?.DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an eror saving your settings.", ErrorOptions.TEXT);
                }
            }
            catch (Exception e)
            {
                
                await DependencyService.Get<IDisplayAlert>()?.DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error saving your settings.", ErrorOptions.TEXT);
            }

        }


        #region Accessors
        /// <summary>
        /// Each setter in this region stores the value and raises a change notification with the
        /// property name, with no equality check, so even assigning an unchanged value notifies
        /// bindings.
        /// </summary>
        public ObservableCollection<string> OrderView
        {
            get => orderView;
            set
            {
                orderView = value;
                OnPropertyChanged("OrderView");
            }
        }

        public string SelectedView
        {
            get => selectedView;
            set
            {
                selectedView = value;
                OnPropertyChanged("SelectedView");
            }
        }

        /// <summary>
        /// 0 selects "Item View" and 1 selects "Grid View", matching the order of OrderView.
        /// </summary>
        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        public bool Toggled
        {
            get => toggled;
            set
            {
                toggled = value;
                OnPropertyChanged("Toggled");
            }
        }
        public bool PrintLogoToggled
        {
            get => printLogoToggled;
            set
            {
                printLogoToggled = value;
                OnPropertyChanged("PrintLogoToggled");
            }
        }

        public ObservableCollection<Control> ControlList
        {
            get => controlList;
            set
            {
                controlList = value;
                OnPropertyChanged("ControlList");
            }
        }

        public Control Control
        {
            get => control;
            set
            {
                control = value;
                OnPropertyChanged("Control");
            }
        }
        public string TruckCode
        {
            get => truckCode;
            set
            {
                truckCode = value;
                OnPropertyChanged("TruckCode");
            }
        }
        public string PrinterButtonText
        {
            get => printerButtonText;
            set
            {
                printerButtonText = value;
                OnPropertyChanged("PrinterButtonText");
            }
        }

        public DiscoveredPrinter HighlightedPrinter
        {
            get => highlightedPrinter;
            set
            {
                highlightedPrinter = value;
                OnPropertyChanged("HighlightedPrinter");
            }
        }

        public bool IsPrinterListRefreshing
        {
            get => isPrinterListRefreshing;
            set
            {
                isPrinterListRefreshing = value;
                OnPropertyChanged("IsPrinterListRefreshing");
            }
        }

        public bool IsSelectingPrinter
        {
            get => isSelectingPrinter;
            set
            {
                isSelectingPrinter = value;
                OnPropertyChanged("IsSelectingPrinter");
            }
        }


        #endregion
    }
}
