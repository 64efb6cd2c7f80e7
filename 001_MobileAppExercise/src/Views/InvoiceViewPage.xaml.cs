/*
 * Shows one invoice by building the page layout, then binding it to a view model created for the
 * given sales header id.
 */
using MobileAppExercise.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvoiceViewPage : ContentPage
    {
        readonly InvoiceViewPageViewModel viewModel;

        public InvoiceViewPage(int slsHdrId)
        {
            InitializeComponent();
            // The same view model goes into the field and the binding context, so the page's
            // bindings read from it.
            BindingContext = viewModel = new InvoiceViewPageViewModel(slsHdrId);
        }
    }
}
