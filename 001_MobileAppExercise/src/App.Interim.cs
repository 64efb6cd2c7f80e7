// Interim: the one App member that the data layer calls, until App.xaml.cs is in the build
// (Start issue), when this file goes.
namespace MobileAppExercise
{
    public partial class App : Xamarin.Forms.Application
    {
        public static ItemsRepository ItemRepo { get; set; }
    }
}
