using MobileAppExercise.Models;
using System.Collections.ObjectModel;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// The payment types offered on the payment screen.
    /// </summary>
    public class PaymentTypePopupViewModel : BaseViewModel
    {
        ObservableCollection<PaymentType> paymentType;

        public PaymentTypePopupViewModel()
        {
        }

        /// <summary>
        /// The popup compares these texts exactly.
        /// </summary>
        public void PaymentTypeSet()
        {
            PaymentType = new ObservableCollection<PaymentType>
            {
                new PaymentType { Type = "CASH" },
                new PaymentType { Type = "CHECK" }
            };
        }

        public ObservableCollection<PaymentType> PaymentType
        {
            get => paymentType;
            set
            {
                paymentType = value;
                OnPropertyChanged(nameof(PaymentType));
            }
        }
    }
}
