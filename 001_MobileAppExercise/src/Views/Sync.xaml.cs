/*
 * Page that creates a SyncViewModel, gives it a reference back to this page, and starts its
 * initialization each time the page appears. It also offers public helpers that work with that
 * view model: a connectivity check that sets the start-day and end-day flags, a client-credentials
 * token request whose result is kept in strToken, and navigation to the transactions route or back
 * to this route.
 */
using Rg.Plugins.Popup.Services;
using System;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using FreshMvvm;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileAppExercise.ViewModels;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using MobileAppExercise.API;
using Newtonsoft.Json;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Sync : ContentPage
    {
        /// <summary>
        /// Holds the access token from the most recent GetToken call; each call overwrites it.
        /// </summary>
        public string strToken;
        private SyncViewModel viewModel;

        public Sync()
        {
            InitializeComponent();

            BindingContext = viewModel = new SyncViewModel();
            // Set right after creating the view model, so it can reach this page before the page
            // first appears.
            viewModel.page = this;
        }

        protected override void OnAppearing()
        {
            // The returned work is not awaited, so the page finishes appearing while
            // initialization continues; this runs on every appearance.
            viewModel.InitializeAsync();
        }

        public async Task<bool> CheckConnection()
        {
            bool connected = false;

            // Check if there is no internet connection
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                connected = false;
                viewModel.StartDayEnabled = true;
                viewModel.EndDayEnabled = false;
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "You are not connected to the internet.\n\nPlease connect and try again.", ErrorOptions.TEXT);
            }
            else
            {
                connected = true;
                viewModel.StartDayEnabled = true;
                viewModel.EndDayEnabled = true;
            }

            return connected;
        }

        public async Task GetToken()
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // A stored "tokenUrl" application property overrides the built-in endpoint.
                var tokenUrl = Application.Current.Properties.ContainsKey("tokenUrl") ? Application.Current.Properties["tokenUrl"].ToString() : "https://login.microsoftonline.com/YOUR_TENANT_ID/oauth2/token";
                var message = new HttpRequestMessage(HttpMethod.Post, tokenUrl);
                var content = "grant_type=client_credentials&client_id=YOUR_CLIENT_ID&client_secret=YOUR_CLIENT_SECRET";
                message.Content = new StringContent(content, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");

                using (var response = await client.SendAsync(message, HttpCompletionOption.ResponseContentRead))
                {

                    using (var responseContent = response.Content)
                    {
                        // The response body is read as a Token and only its access_token is kept.
                        var token = await responseContent.ReadAsAsync<Token>();
                        strToken = token.access_token;
                    }
                }

            }
        }

        public async void GoHome()
        {
            // Closes the topmost popup, if one is open, before switching routes.
            if (PopupNavigation.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
            }

            await Shell.Current.GoToAsync("//TransactionsPage");
        }

        public async void Refresh()
        {
            await Shell.Current.GoToAsync("//Sync");
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {

            // The alert appears only when a "Test" property is stored; otherwise the click does
            // nothing.
            if (Application.Current.Properties.ContainsKey("Test"))
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", Application.Current.Properties["Test"].ToString(), ErrorOptions.TEXT);
            }

        }
    }
}
