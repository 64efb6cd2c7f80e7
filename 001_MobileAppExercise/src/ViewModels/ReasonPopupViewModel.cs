/*
 * Holds the list of Reason items that a view binds to. The constructor loads it from the item
 * repository and waits for the load to finish. ReasonSet replaces it with five fixed entries. Each
 * assignment raises a change notice so the view refreshes.
 */
using MobileAppExercise.Models;
using System.Collections.ObjectModel;

namespace MobileAppExercise.ViewModels
{
    public class ReasonPopupViewModel : BaseViewModel
    {
        private ObservableCollection<Reason> reason;
        public ObservableCollection<Reason> Reason
        {
            get { return reason; }
            set { reason = value; OnPropertyChanged("Reason"); }
        }

        public ReasonPopupViewModel()
        {
            //For getting Reason from database.
            var task = System.Threading.Tasks.Task.Run(async () => Reason = new ObservableCollection<Reason>(await App.ItemRepo.GetReasonsAsync()));
            // Blocking here means Reason is set before the constructor returns, and any load
            // failure surfaces as an AggregateException.
            task.Wait();
        }

        public void ReasonSet()
        {
            //For testing purpose. Uses test data and not data from database.
            Reason = new ObservableCollection<Reason>
            {
                new Reason()  { ReasonId = 1, ReasonCode = "1", Description = "Damage" },
                new Reason()  { ReasonId = 2, ReasonCode = "2", Description = "Out of Date" },
                new Reason()  { ReasonId = 3, ReasonCode = "3", Description = "Over Stock" },
                new Reason()  { ReasonId = 4, ReasonCode = "4", Description = "Customer Rejected" },
                new Reason()  { ReasonId = 5, ReasonCode = "5", Description = "Buy Back" }
            };
        }
    }
}
