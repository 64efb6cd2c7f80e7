/*
 * Raises PropertyChanged for bound views; OnPropertyChanged defaults the name to the calling
 * member, so a setter can call it with no argument.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MobileAppExercise.ViewModels
{
    /// <summary>
    /// Change notification for the view models' bindings.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
