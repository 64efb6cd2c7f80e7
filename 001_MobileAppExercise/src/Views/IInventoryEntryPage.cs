using Xamarin.Forms;

namespace MobileAppExercise.Views
{
    /// <summary>
    /// What the inventory entry view model calls on its page: the line entry page and the transfer page.
    /// </summary>
    public interface IInventoryEntryPage
    {
        INavigation Navigation { get; }

        void MoveToReview();

        void MoveBack();

        void EntryFocus();

        void CaseFocus();

        void SetFocus();
    }
}
