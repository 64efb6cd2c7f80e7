/*
 * Handles device activation. The constructor pre-fills the entries from stored Properties.
 * OnAppearing skips straight to the Shell when a code is already stored. The button checks the
 * fields and connectivity, gets a token, then asks the server for settings. The typed values are
 * saved to Properties and to the Control row only after the server answers with settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MobileAppExercise.API;
using MobileAppExercise.Models;
using Newtonsoft.Json;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    /// <summary>
    /// Activation of the device: the typed code and connection settings are checked against the
    /// server (GET settings), then kept in Properties and the Control row, and the Shell is shown.
    /// An activated device goes straight to the Shell; Re-activate (AdminPage) clears the code.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();

            // GetProperty returns null for a missing key, so a new device opens with empty fields.
            entryActivationCode.Text = GetProperty("activationCode");
            entryBaseUrl.Text = GetProperty("baseUrl");
            entryServerName.Text = GetProperty("serverName");
            entryDbName.Text = GetProperty("dbName");
            entryTruckCode.Text = GetProperty("truckCode");
            entryPartnerType.Text = GetProperty("partnerType");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A stored, non-null code alone counts as activated; the values are not checked
            // against the server again.
            if (GetProperty("activationCode") != null)
            {
                // After the page has finished appearing, as MainPage is replaced.
                Device.BeginInvokeOnMainThread(ShowShell);
            }
        }

        private static string GetProperty(string key)
        {
            // ContainsKey is checked first because reading a missing key from the Properties
            // dictionary throws. ToString returns any stored value as text.
            if (Application.Current.Properties.ContainsKey(key) && Application.Current.Properties[key] != null)
            {
                return Application.Current.Properties[key].ToString();
            }
            return null;
        }

        async void btnActivate_Clicked(object sender, EventArgs e)
        {
            // ?.Trim keeps null for an entry that has no text, and a whitespace-only entry becomes
            // "", which the check below rejects.
            string activationCode = entryActivationCode.Text?.Trim();
            string baseUrl = entryBaseUrl.Text?.Trim();
            string serverName = entryServerName.Text?.Trim();
            string dbName = entryDbName.Text?.Trim();
            string truckCode = entryTruckCode.Text?.Trim();
            string partnerType = entryPartnerType.Text?.Trim();

            // All six values are required; one empty value stops activation before any network
            // call.
            if (new[] { activationCode, baseUrl, serverName, dbName, truckCode, partnerType }.Any(string.IsNullOrEmpty))
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "Please fill in every field.", ErrorOptions.TEXT);
                return;
            }

            // Only full Internet access passes; constrained or local-only access counts as
            // offline.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "You are not connected to the internet.\n\nPlease connect to the internet and try again.", ErrorOptions.TEXT);
                return;
            }

            // The sync code appends paths directly to the base URL.
            if (!baseUrl.EndsWith("/"))
            {
                // A base of "a/b" becomes "a/b/", so adding "settings" later gives "a/b/settings".
                baseUrl += "/";
            }

            Processing(true);
            Control settings = null;
            try
            {
                lblStatus.Text = "Getting token...";
                // A null token skips the settings request, which leaves settings null.
                string token = await GetToken();
                if (token != null)
                {
                    lblStatus.Text = "Checking activation...";
                    settings = await GetSettings(baseUrl, token, activationCode, serverName, dbName, truckCode, partnerType);
                }
            }
            catch (Exception ex)
            {
                // Token, network and parse errors are all logged and leave settings null, so the
                // user sees one failure message for every cause.
                Log.Error(ex, "Activation failed");
            }
            // Runs after the try/catch, so the button is enabled again on every path.
            Processing(false);

            if (settings == null)
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "Activation failed.\n\nPlease check the activation code and the settings and try again.", ErrorOptions.TEXT);
                return;
            }

            // Saved only after the server has answered; SavePropertiesAsync writes the values to
            // storage for the next launch.
            Application.Current.Properties["activationCode"] = activationCode;
            Application.Current.Properties["baseUrl"] = baseUrl;
            Application.Current.Properties["serverName"] = serverName;
            Application.Current.Properties["dbName"] = dbName;
            Application.Current.Properties["truckCode"] = truckCode;
            Application.Current.Properties["partnerType"] = partnerType;
            await Application.Current.SavePropertiesAsync();

            List<Control> controlData = await App.ItemRepo.GetControlData();
            // The first Control row is reused when there is one, so activating again updates that
            // row.
            Control control = controlData.Count > 0 ? controlData[0] : new Control();
            control.activationCode = activationCode;
            control.ServerName = serverName;
            control.DbName = dbName;
            control.TruckCode = truckCode;
            control.partnerType = partnerType;
            if (controlData.Count == 0)
            {
                await App.ItemRepo.InsertControlAsync(control);
            }
            else
            {
                await App.ItemRepo.UpdateControlAsync(control);
            }
            // Makes the new truck code available to the rest of the app without reading storage
            // again.
            App.TruckCode = truckCode;

            Log.Information("Device activated for truck {TruckCode}", truckCode);

            ShowShell();
        }

        private async void ShowShell()
        {
            // Shown modally by Logout: the modal page goes with the old navigation.
            if (Navigation.ModalStack.Contains(this))
            {
                // Pops this page first when it is on the modal stack, then replaces MainPage with
                // the Shell.
                await Navigation.PopModalAsync();
            }
            Application.Current.MainPage = new AppShell();
        }

        private void Processing(bool on)
        {
            btnActivate.IsEnabled = !on;
            processing.IsVisible = on;
            processing.IsRunning = on;
            if (!on)
            {
                // Clearing the status text when processing ends removes the last step message.
                lblStatus.Text = "";
            }
        }

        /// <summary>
        /// The same sign-in as the Sync page: a token for the app's client credentials.
        /// </summary>
        private async Task<string> GetToken()
        {
            // A stored "tokenUrl" property takes precedence over the built-in endpoint.
            string tokenUrl = GetProperty("tokenUrl") ?? "https://login.microsoftonline.com/YOUR_TENANT_ID/oauth2/token";

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var message = new HttpRequestMessage(HttpMethod.Post, tokenUrl);
                // Requests a token with the client-credentials grant, sent as a form-encoded body.
                var content = "grant_type=client_credentials&client_id=YOUR_CLIENT_ID&client_secret=YOUR_CLIENT_SECRET";
                message.Content = new StringContent(content, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");

                using (var response = await client.SendAsync(message, HttpCompletionOption.ResponseContentRead))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // A refused token request returns null; the caller then skips the settings
                        // call and reports a failed activation.
                        return null;
                    }
                    // ReadAsAsync comes from System.Net.Http.Formatting; a body that reads as null
                    // gives a null token.
                    return (await response.Content.ReadAsAsync<Token>())?.access_token;
                }
            }
        }

        /// <summary>
        /// Asks the server for the route's settings with the typed values; null when it refuses.
        /// </summary>
        private async Task<Control> GetSettings(string baseUrl, string token, string activationCode, string serverName, string dbName, string truckCode, string partnerType)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // The activation values go to the server as request headers, not in the URL.
                client.DefaultRequestHeaders.Add("activationCode", activationCode);
                client.DefaultRequestHeaders.Add("route", truckCode);
                client.DefaultRequestHeaders.Add("partnertype", partnerType);
                client.DefaultRequestHeaders.Add("dbServer", serverName);
                client.DefaultRequestHeaders.Add("dbName", dbName);
                using (var response = await client.GetAsync(baseUrl + "settings"))
                {
                    // The body is read before the status is checked; an empty or whitespace body
                    // counts as a refusal, just like an error status.
                    string result = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(result))
                    {
                        return null;
                    }
                    // The caller uses the result only to tell success from failure: the stored
                    // Control row gets the typed values, not these deserialized ones.
                    return JsonConvert.DeserializeObject<Control>(result);
                }
            }
        }
    }
}
