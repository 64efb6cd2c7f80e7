using Xamarin.Forms;

namespace MobileAppExercise
{
    // A DatePicker the platform renders without its underline.
    public class CustomDatePicker : DatePicker
    {
    }
}
