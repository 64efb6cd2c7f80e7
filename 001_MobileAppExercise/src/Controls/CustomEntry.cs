using Xamarin.Forms;

namespace MobileAppExercise
{
    // An Entry the platform renders without its underline.
    public class CustomEntry : Entry
    {
    }
}
