using System;
using System.Linq;
using System.Threading.Tasks;
using MobileAppExercise.Droid;
using Rg.Plugins.Popup.Services;
using Serilog;
using Xamarin.Forms;

[assembly: Dependency(typeof(DisplayAlert_Android))]
namespace MobileAppExercise.Droid
{
    /// <summary>
    /// Plays the alert's sound file and shows the alert on the page on top: iType 2 asks Yes/No
    /// (true = Yes), any other iType has one OK button and gives true.
    /// </summary>
    public class DisplayAlert_Android : IDisplayAlert
    {
        public Task<bool> DisplayErrorPlayAudioFile(string fileName, string sTitle, string sMessage, int iType = 1)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                PlayAudioFile(fileName);
                Page page = TopPage();
                if (iType == 2)
                {
                    return await page.DisplayAlert(sTitle, sMessage, "Yes", "No");
                }
                await page.DisplayAlert(sTitle, sMessage, "OK");
                return true;
            });
        }

        /// <summary>The device has no speaker: the sound played is written to the log.</summary>
        static void PlayAudioFile(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                Log.Information("Sound {FileName}", fileName);
            }
        }

        static Page TopPage()
        {
            if (PopupNavigation.PopupStack.Count > 0)
            {
                return PopupNavigation.PopupStack.Last();
            }
            var app = Xamarin.Forms.Application.Current;
            var modals = app.MainPage.Navigation.ModalStack;
            Page page = modals.Count > 0 ? modals.Last() : app.MainPage;
            while (true)
            {
                if (page is Shell shell && shell.CurrentPage != null)
                    page = shell.CurrentPage;
                else if (page is NavigationPage navigation && navigation.CurrentPage != null)
                    page = navigation.CurrentPage;
                else if (page is FlyoutPage flyout && flyout.Detail != null)
                    page = flyout.Detail;
                else
                    return page;
            }
        }
    }
}
