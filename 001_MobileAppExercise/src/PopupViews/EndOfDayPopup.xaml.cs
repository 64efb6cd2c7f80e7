/*
 * A popup page bound to a shared SyncViewModel: its entries select their whole text when focused,
 * put back "0" when emptied and pass other edits to the view model, and its cancel button closes
 * the popup.
 */
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EndOfDayPopup : PopupPage
    {
        private SyncViewModel viewModel;
        private int count = 0;

        public EndOfDayPopup(SyncViewModel syncViewModel)
        {
            InitializeComponent();
            // The same instance is kept in a field so that the text-change handler can call
            // EntryChanged on it.
            BindingContext = viewModel = syncViewModel;
        }

        public async void GoHome()
        {
            await Shell.Current.GoToAsync("//TransactionsPage");
        }

        public async void ClosePopup()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            ClosePopup();
        }

        void Entry_Focused(object sender, FocusEventArgs e)
        {
            Dispatcher.BeginInvokeOnMainThread(() => {
                var entry = sender as Entry;
                entry.CursorPosition = 0;
                // Selecting from position 0 across the full length highlights all the text, so the
                // first keystroke replaces a value such as "0".
                entry.SelectionLength = entry.Text.Length;
            });
        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            count++;
            // Setting Text to "0" raises TextChanged again with "0", and that second call reaches
            // EntryChanged.
            if (e.NewTextValue == "")
            {
                ((Entry)sender).Text = "0";
            }
            else
            {
                viewModel.EntryChanged();
            }
        }
    }
}
