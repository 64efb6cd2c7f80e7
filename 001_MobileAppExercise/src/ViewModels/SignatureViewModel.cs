/*
 * Keeps a signature pad, a transaction type, an integer id and a signature popup page for one
 * signing session. It exposes SaveCommand, which runs Save. It also exposes a bindable signature
 * image that raises PropertyChanged whenever it is set.
 */
using FreshMvvm;
using MobileAppExercise;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Services;
using Syncfusion.XForms.SignaturePad;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MobileAppExercise.ViewModels
{
    public class SignatureViewModel : BaseViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private SfSignaturePad signaturePad;
        private int slshdrId;
        private string transactionType;
        private SignaturePopup page;
        private ImageSource signaturePadSource;

        public Command SaveCommand { get; private set; }

        /// <summary>
        /// All four values are stored before SaveCommand is created.
        /// </summary>
        public SignatureViewModel(SfSignaturePad sfSignaturePad, string transactionType, int slshdrId, SignaturePopup page)
        {
            signaturePad = sfSignaturePad;
            this.slshdrId = slshdrId;
            this.transactionType = transactionType;
            this.page = page;

            SaveCommand = new Command(Save);
        }

        public ImageSource SignaturePadSource 
        {
            get
            {
                return signaturePadSource;
            }
            set
            {
                signaturePadSource = value;
                // The name is passed explicitly, so the CallerMemberName default goes unused.
                // Handlers are notified on every set, even when the value is unchanged.
                NotifyPropertyChanged("SignaturePadSource");
            }
        }
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // If no handler is subscribed, nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private void Save()
        {
        }
    }
}
