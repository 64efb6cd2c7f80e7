/*
 * Backs the end-of-day popup. It starts with today's date and a one-day range covering today, and
 * loads sales header rows into Transactions in the background. On Send it closes its popup and
 * hands off to the sync view model's SendTransactions.
 */
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using Syncfusion.SfCalendar.XForms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    public class EndOfDayPopupViewModel : BaseViewModel
    {
        private SyncViewModel syncViewModel;
        private EndOfDayPopup endOfDayPopup;

        #region Constructor
        public EndOfDayPopupViewModel(SyncViewModel viewModel, EndOfDayPopup endOfDayPopup)
        {
            TransactionsDate = DateTime.Today;
            TransactionsDateRange = new SelectionRange();
            TransactionsDateRange.StartDate = DateTime.Today;
            TransactionsDateRange.EndDate = DateTime.Today;
            // The load is started but not awaited, so Transactions stays null until the query
            // finishes. The lambda's return value is discarded; only the property assignment,
            // which raises the change, matters.
            Task.Run(async () =>
            {
                var transactions = await App.ItemRepo.GetSlsHdrDisplayAsync();
                return Transactions = new List<SlsHdrDisplay>(transactions);
            });

            syncViewModel = viewModel;
            this.endOfDayPopup = endOfDayPopup;

            SendCommand = new Command(_ =>
            {
                Send();
            });
        }
        #endregion

        #region Commands
        public ICommand SendCommand { get; }
        /// <summary>
        /// The popup is closed first, and then SendTransactions runs on the caller's thread. The
        /// send itself happens in the sync view model and not here.
        /// </summary>
        public void Send()
        {
            endOfDayPopup.ClosePopup();
            syncViewModel.SendTransactions();
        }
        #endregion

        #region Getters and Setters
        private List<SlsHdrDisplay> transactions = null;
        public List<SlsHdrDisplay> Transactions
        {
            get
            {
                return transactions;
            }
            set
            {
                transactions = value;
                OnPropertyChanged("Transactions");
            }
        }
        /// <summary>
        /// Only a bindable flag; no code in this class reads or sets it.
        /// </summary>
        private bool isExpand;
        public bool IsExpand
        {
            get
            {
                return isExpand;
            }
            set
            {
                isExpand = value;
                OnPropertyChanged("IsExpand");
            }
        }
        private DateTime transactionsDate;
        public DateTime TransactionsDate
        {
            get
            {
                return transactionsDate;
            }
            set
            {
                transactionsDate = value;
                OnPropertyChanged("TransactionsDate");
            }
        }
        private SelectionRange transactionsDateRange;
        public SelectionRange TransactionsDateRange
        {
            get
            {
                return transactionsDateRange;
            }
            set
            {
                transactionsDateRange = value;
                OnPropertyChanged("TransactionsDateRange");
            }
        }
        #endregion

        /// <summary>
        /// Replaces the list with a fresh query result, which raises Transactions' change so bound
        /// views reload. Callers cannot await it because it is async void.
        /// </summary>
        public async void LoadTransactions()
        {
            Transactions = await App.ItemRepo.GetSlsHdrDisplayAsync();
        }
    }
}
