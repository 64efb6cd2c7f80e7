/*
 * Loads inventory transaction display rows from the app repository into a bindable list and
 * reloads them whenever a line-item or delivery-number popup view model sends "RefreshInv". The
 * Back command hands navigation to the owning page. The Post command opens the adjustments popup,
 * the print sequence popup, or an error alert, depending on what the list holds. Init is the
 * single reload path and also resets Printing and Opacity. Both popups are given this view model
 * instance.
 */
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.ViewModels
{
    public class InventoryViewModel : BaseViewModel
    {
        public Views.InventoryPage page;
        List<InvTrxDisplay> inventory;
        bool printing;
        double opacity;
        string status;
        public InventoryViewModel(Views.InventoryPage page)
        {
            // Init runs before the page field is assigned. Because it is async void, the
            // constructor returns before the repository call finishes, so Inventory can still be
            // null right after construction.
            Init();
            this.page = page;

            BackCommand = new Command(_ =>
            {
                Back();
            });

            PostCommand = new Command(_ =>
            {
                Post();
            });

            // MessagingCenter matches on the sender type as well as the message name, so each
            // sender type needs its own subscription. Every reload goes through Init, which also
            // resets Printing and Opacity.
            MessagingCenter.Subscribe<InventoryLineItemViewModel>(this, "RefreshInv", (sender) => 
            {
                Init();
            });

            // The dock interface sends "RefreshInv" as well, after importing receive lines.
            MessagingCenter.Subscribe<DeliveryNumberPopupViewModel>(this, "RefreshInv", (sender) =>
            {
                Init();
            });
        }

        public async void Init()
        {
            Printing = false;
            Opacity = 1.0;
            // The list is replaced as a whole, so bindings see one change notification per reload
            // rather than one per item.
            Inventory = await App.ItemRepo.GetAllInventoryDisplay();
        }

        public ICommand BackCommand { get; }

        private void Back()
        {
            page.MoveBack();
        }

        public ICommand PostCommand { get; }

        private async void Post()
        {
            // A null list makes this comparison false, so null falls through to the alert just as
            // an empty list does.
            if (Inventory?.Count > 0)
            {
                // A single physical count ("P") transaction is enough to route through the adjustments
                // popup. Otherwise posting goes straight to the print sequence.
                if (Inventory.Find(x => x.Type == "P") != null)
                {
                    // The popup receives this view model instance rather than a copy of the list.
                    await PopupNavigation.Instance.PushAsync(new AdjustmentsPopup(this), true);
                }
                else { 
                    await PopupNavigation.Instance.PushAsync(new InvPrintSequencePopup(this), true);
                }
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "There are no inventory transactions on device.", ErrorOptions.TEXT);
            }
        }

        public List<InvTrxDisplay> Inventory
        {
            get
            {
                return inventory;
            }
            set
            {
                inventory = value;
                // Notifications use the property name as a string, so renaming a property without
                // updating its string stops bindings from refreshing.
                OnPropertyChanged("Inventory");
            }
        }
        public bool Printing
        {
            get
            {
                return printing;
            }
            set
            {
                printing = value;
                OnPropertyChanged("Printing");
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
