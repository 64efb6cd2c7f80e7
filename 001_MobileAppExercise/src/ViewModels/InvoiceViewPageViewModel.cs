/*
 * Loads one sales header and its lines by id and exposes them as bindable lists, then derives a
 * page title from the header's type code. The two queries run independently on background tasks,
 * so either property may be set first. Each property stays null until its query completes.
 */
using MobileAppExercise.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileAppExercise.ViewModels
{
    public class InvoiceViewPageViewModel : BaseViewModel
    {
        string pageTitle;
        List<SlsHdrDisplay> transaction;
        List<SlsLin> transactionDetails;

        public InvoiceViewPageViewModel(int slsHdrId)
        {
            // Neither task is awaited, so the constructor returns at once and both setters run
            // later on thread-pool threads.
            Task.Run(async () =>
            {
                var result = await App.ItemRepo.GetSlsHdrByIdAsync(slsHdrId);
                return Transaction = new List<SlsHdrDisplay>(result);
            });

            Task.Run(async () =>
            {
                var result = await App.ItemRepo.GetSlsLinAsync(slsHdrId);
                return TransactionDetails = new List<SlsLin>(result);
            });
        }

        public string PageTitle
        {
            get
            {
                return pageTitle;
            }
            set
            {
                pageTitle = value;
                OnPropertyChanged("PageTitle");
            }
        }
        public List<SlsHdrDisplay> Transaction
        {
            get
            {
                return transaction;
            }
            set
            {
                transaction = value;

                // Only the first header decides the title. For example, Type "I" with RefNo 1042
                // gives "Invoice #1042", "R" gives "Return #1042", and any other code gives "RefNo
                // #1042". The setter reads index 0, so it expects a list holding at least one
                // header.
                if (transaction[0].Type == "I")
                {
                    PageTitle = $"Invoice #{transaction[0].RefNo}";
                }
                else if (transaction[0].Type == "R")
                {
                    PageTitle = $"Return #{transaction[0].RefNo}";
                }
                else
                {
                    PageTitle = $"RefNo #{transaction[0].RefNo}";
                }

                // PageTitle raises its own notification before this one, so a bound title updates
                // ahead of the header list.
                OnPropertyChanged("Transaction");
            }
        }
        public List<SlsLin> TransactionDetails
        {
            get
            {
                return transactionDetails;
            }
            set
            {
                transactionDetails = value;
                OnPropertyChanged("TransactionDetails");
            }
        }
    }
}
