    using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class EndOfDayPopup : PopupPage
    {
    }
}
