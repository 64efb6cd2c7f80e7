/*
 * Backs a popup that lists the sales lines of one header record and lets the user re-sort them,
 * pick an item and complete the transaction. Every reload goes through App.ItemRepo.GetSlsLinAsync
 * and replaces the Transaction collection as a whole, so bindings see a new collection rather than
 * item-level changes. Setting SlshdrId or Sort reloads at once, while each column command flips
 * its own direction field and reloads by that column. Repository calls run on the thread pool and
 * are waited on synchronously, so setters and commands return only after Transaction has been
 * replaced. Load runs last from the constructor and applies the stored sort style after a
 * one-second pause.
 */
using MobileAppExercise.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Linq;
using System.Windows.Input;

namespace MobileAppExercise.ViewModels
{
    public class LineViewItemsPopupViewModel : BaseViewModel
    {
        private int slshdrId;
        public int SlshdrId
        {
            get
            {
                return slshdrId;
            }
            set
            {
                slshdrId = value;

                // Runs the fetch on the thread pool and blocks until it finishes, so Transaction
                // already holds the lines for the new id when the change notification below is
                // raised; a failed fetch surfaces here as an AggregateException from Wait.
                Task.Run(async () =>
                {
                    var lines = await App.ItemRepo.GetSlsLinAsync(SlshdrId);
                    Transaction = new ObservableCollection<SlsLin>(lines);
                }).Wait();

                OnPropertyChanged("SlshdrId");
            }
        }
        private string sort;
        public string Sort
        {
            get
            {
                return sort;
            }
            set
            {
                sort = value;
                OnPropertyChanged("Sort");

                // Reloads with the new sort key but no direction argument; the notification for
                // Sort has already gone out before the lines arrive.
                Task.Run(async () =>
                {
                    var lines = await App.ItemRepo.GetSlsLinAsync(SlshdrId, sort);
                    Transaction = new ObservableCollection<SlsLin>(lines);
                }).Wait();
            }
        }
        /// <summary>
        /// The per-column direction fields hold "ASC" or "DESC"; each is flipped by
        /// ToggleSortDirection and passed to the repository by its matching SortBy method.
        /// </summary>
        private string itemSortDirection;
        public string ItemSortDirection
        {
            get
            {
                return itemSortDirection;
            }
            set
            {
                itemSortDirection = value;
                OnPropertyChanged("ItemSortDirection");
            }
        }
        private string pcQtySortDirection;
        public string PcQtySortDirection
        {
            get
            {
                return pcQtySortDirection;
            }
            set
            {
                pcQtySortDirection = value;
                OnPropertyChanged("PcQtySortDirection");
            }
        }
        private string csQtySortDirection;
        public string CsQtySortDirection
        {
            get
            {
                return csQtySortDirection;
            }
            set
            {
                csQtySortDirection = value;
                OnPropertyChanged("CsQtySortDirection");
            }
        }
        private string ordQtySortDirection;
        public string OrdQtySortDirection
        {
            get
            {
                return ordQtySortDirection;
            }
            set
            {
                ordQtySortDirection = value;
                OnPropertyChanged("OrdQtySortDirection");
            }
        }
        private string caseOrdSortDirection;
        public string CaseOrdSortDirection
        {
            get
            {
                return caseOrdSortDirection;
            }
            set
            {
                caseOrdSortDirection = value;
                OnPropertyChanged("CaseOrdSortDirection");
            }
        }
        private string priceSortDirection;
        public string PriceSortDirection
        {
            get
            {
                return priceSortDirection;
            }
            set
            {
                priceSortDirection = value;
                OnPropertyChanged("PriceSortDirection");
            }
        }
        private string transactionType;
        public string TransactionType
        {
            get
            {
                return transactionType;
            }
            set
            {
                transactionType = value;
                OnPropertyChanged("TransactionType");
            }
        }
        /// <summary>
        /// Replaced on every reload and never edited in place, so listeners get one Transaction
        /// notification per reload.
        /// </summary>
        private ObservableCollection<SlsLin> transaction;
        public ObservableCollection<SlsLin> Transaction
        {
            get
            {
                return transaction;
            }
            set
            {
                transaction = value;
                OnPropertyChanged("Transaction");
            }
        }
        private Items selectItem;
        public Items SelectItem
        {
            get
            {
                return selectItem;
            }
            set
            {
                selectItem = value;
                // Other subscribers learn of the selection through MessagingCenter, with this view
                // model as sender, before the property's own change notification is raised.
                MessagingCenter.Send(this, "ItemSelected", selectItem);
                OnPropertyChanged("SelectItem");
            }
        }

        public LineViewItemsPopupViewModel(LineItemViewModel viewModel)
        {
            CompleteCommand = new Command(_ =>
            {
                Complete();
            });

            SortByItemCommand = new Command(_ =>
            {
                SortByItem();
            });

            SortByPCQtyCommand = new Command(_ =>
            {
                SortByPCQty();
            });

            SortByCSQtyCommand = new Command(_ =>
            {
                SortByCSQty();
            });

            SortByOrdQtyCommand = new Command(_ =>
            {
                SortByOrdQty();
            });

            SortByCaseOrdQtyCommand = new Command(_ =>
            {
                SortByCaseOrdQty();
            });

            SortByPriceCommand = new Command(_ =>
            {
                SortByPrice();
            });

            // Fetches with SlshdrId as it stands during construction, which is the int default 0
            // because nothing has assigned it yet.
            Task.Run(async () =>
            {
                var lines = await App.ItemRepo.GetSlsLinAsync(SlshdrId);
                Transaction = new ObservableCollection<SlsLin>(lines);
            }).Wait();

            // Orders the fetched lines by ItemCode in memory and swaps in the ordered collection.
            var sortedLines = Transaction.OrderBy(x => x.ItemCode).ToList();
            Transaction = new ObservableCollection<SlsLin>(sortedLines);

            // Starting every column at "ASC" means the first tap on any column flips it to "DESC".
            ItemSortDirection = "ASC";
            PcQtySortDirection = "ASC";
            CsQtySortDirection = "ASC";
            OrdQtySortDirection = "ASC";
            CaseOrdSortDirection = "ASC";
            PriceSortDirection = "ASC";

            // Load is async void and not awaited, so the constructor returns before the stored
            // sort style is applied.
            Load();
        }
        
        public async void Load()
        {
            // Only the first control record's SortStyle is used, so at least one record is
            // expected.
            var control = await App.ItemRepo.GetControlData();

            // Waits one second on a thread-pool thread, without blocking the caller, before
            // applying the sort.
            await Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(1000);
            });

            // Assigning through the property rather than the field runs the Sort setter and so
            // reloads the lines with this sort style.
            Sort = control[0].SortStyle;
        }

        public ICommand CompleteCommand
        {
            get;
        }
        /// <summary>
        /// Completes the transaction for SlshdrId with false as the second argument and reports the
        /// result through the platform IDisplayAlert service with a sound; a returned count of zero
        /// or less is treated as failure. Being async void, any exception is not passed back to the
        /// command.
        /// </summary>
        async void Complete()
        {
            var count = await App.ItemRepo.CompleteTransaction(SlshdrId, false);

            if (count > 0)
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroSuccess.wav", "Success", "Your transaction is complete.", ErrorOptions.TEXT);
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error trying to complete your transaction.", ErrorOptions.TEXT);
            }
        }

        /// <summary>
        /// Flips "ASC" to "DESC"; any other value, including null or "DESC", becomes "ASC". Because
        /// it writes the backing field by ref, the direction property's setter does not run and no
        /// change notification is raised for that direction.
        /// </summary>
        void ToggleSortDirection(ref string sortDirection)
        {
            if (sortDirection == "ASC")
            {
                sortDirection = "DESC";
            }
            else
            {
                sortDirection = "ASC";
            }
        }

        public ICommand SortByItemCommand
        {
            get;
        }
        /// <summary>
        /// Each SortBy method follows one pattern: flip its own column's direction, then reload and
        /// block until done, passing a fixed column key and the new direction; after construction
        /// the first call here sends "Item Code" with "DESC" and the second sends "ASC".
        /// </summary>
        void SortByItem()
        {
            ToggleSortDirection(ref itemSortDirection);

            Task.Run(async () =>
            {
                var lines = await App.ItemRepo.GetSlsLinAsync(SlshdrId, "Item Code", ItemSortDirection);
                Transaction = new ObservableCollection<SlsLin>(lines);
            }).Wait();
        }

        public ICommand SortByPCQtyCommand
        {
            get;
        }
        void SortByPCQty()
        {
            ToggleSortDirection(ref pcQtySortDirection);

            Task.Run(async () =>
            {
                var lines = await App.ItemRepo.GetSlsLinAsync(SlshdrId, "PC", PcQtySortDirection);
                Transaction = new ObservableCollection<SlsLin>(lines);
            }).Wait();
        }

        public ICommand SortByCSQtyCommand
        {
            get;
        }
        void SortByCSQty()
        {
            ToggleSortDirection(ref csQtySortDirection);

            Task.Run(async () =>
            {
                var lines = await App.ItemRepo.GetSlsLinAsync(SlshdrId, "CS", CsQtySortDirection);
                Transaction = new ObservableCollection<SlsLin>(lines);
            }).Wait();
        }

        public ICommand SortByOrdQtyCommand
        {
            get;
        }
        void SortByOrdQty()
        {
            ToggleSortDirection(ref ordQtySortDirection);

            Task.Run(async () =>
            {
                var lines = await App.ItemRepo.GetSlsLinAsync(SlshdrId, "Ord", OrdQtySortDirection);
                Transaction = new ObservableCollection<SlsLin>(lines);
            }).Wait();
        }

        public ICommand SortByCaseOrdQtyCommand
        {
            get;
        }
        void SortByCaseOrdQty()
        {
            ToggleSortDirection(ref caseOrdSortDirection);

            Task.Run(async () =>
            {
                var lines = await App.ItemRepo.GetSlsLinAsync(SlshdrId, "CaseOrd", CaseOrdSortDirection);
                Transaction = new ObservableCollection<SlsLin>(lines);
            }).Wait();
        }

        public ICommand SortByPriceCommand
        {
            get;
        }
        /// <summary>
        /// Uses the "Price" key; its direction is independent of the other columns, so toggling
        /// price leaves, for example, ItemSortDirection unchanged.
        /// </summary>
        void SortByPrice()
        {
            ToggleSortDirection(ref priceSortDirection);

            Task.Run(async () =>
            {
                var lines = await App.ItemRepo.GetSlsLinAsync(SlshdrId, "Price", PriceSortDirection);
                Transaction = new ObservableCollection<SlsLin>(lines);
            }).Wait();
        }
    }
}
