/*
 * Removes the "RefreshTransactions" subscription held under Application.Current when the page
 * hides, and shows an alert on every second Completed event from an editor.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;

namespace MobileAppExercise.Views
{
    public partial class TransactionsPage : ContentPage
    {
        #region Overridden Methods

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<object, string>(Application.Current, "RefreshTransactions");
        }
        #endregion

        #region Event Handlers
        private void Editor_Completed(object sender, EventArgs e)
        {
            // For example, the first Completed sets the count to 1; the second sets it to 2, shows
            // the alert and resets it to 0.
            enterKeyPressCount++;
            if (enterKeyPressCount == 2)
            {
                enterKeyPressCount = 0;
                DisplayAlert("Alert", "Enter key pressed twice!", "OK");
            }
        }
        #endregion
     
    }
}
