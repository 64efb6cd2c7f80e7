/*
 * Menu row model whose two colour setters store the value and then raise PropertyChanged, so bound
 * views repaint when the selection colours change. Id, Title and Icon are plain properties that
 * raise no notification, so changing them after binding is not reflected in the view.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MobileAppExercise.Models
{
    /// <summary>
    /// One row of MenuPage's list; the colours change when the row is tapped.
    /// </summary>
    public class HomeMenuItem : INotifyPropertyChanged
    {
        private System.Drawing.Color selectedBackgroundColor;
        private System.Drawing.Color selectedTextColor;

        public MenuItemType Id { get; set; }

        public string Title { get; set; }

        public string Icon { get; set; }

        public System.Drawing.Color SelectedBackgroundColor
        {
            get { return selectedBackgroundColor; }
            set
            {
                selectedBackgroundColor = value;
                OnPropertyChanged();
            }
        }

        public System.Drawing.Color SelectedTextColor
        {
            get { return selectedTextColor; }
            set
            {
                selectedTextColor = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name, so the setters pass
        /// nothing; the null-conditional call does nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
