/*
 * Gates entry to the admin page behind a password fetched from a backend service. When the device
 * has internet, a login click locks the popup and shows a progress indicator, then GetPassword
 * runs. GetPassword first calls GetToken, which posts a client-credentials request and stores the
 * returned access token in the Token field. It then reads server and database names from the first
 * control-data record and requests a Utility record, whose utilityCode is compared with the
 * entered password. Any exception along this path closes the popup and shows an error alert.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MobileAppExercise.API;
using MobileAppExercise.Models;
using MobileAppExercise.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.PopupViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdminLoginPopup : PopupPage
	{
		/// <summary>
		/// Page whose navigation stack receives the AdminPage on a correct password.
		/// </summary>
		SettingsView settingsPage;
		Utility util;
		/// <summary>
		/// Written by GetToken and read by GetPassword as the bearer header, so GetToken must
		/// finish first.
		/// </summary>
		string Token;

		public AdminLoginPopup (SettingsView page)
		{
			InitializeComponent ();
			settingsPage = page;
		}

		async void btnLogin_Clicked(object sender, EventArgs e)
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				// Blocks dismissal and resubmission while the requests are awaited.
				CloseWhenBackgroundIsClicked = false;
				entryPassword.IsEnabled = false;
				btnLogin.IsEnabled = false;
				frame.HeightRequest = 225;
				processing.IsVisible = true;
				try
				{
					await GetPassword();
				}
				catch (Exception ex)
				{
					Log.Error("There was an {@Error} getting the admin password", ex);
					await PopupNavigation.Instance.PopAsync(true);
					await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error processing your request.", ErrorOptions.TEXT);
					return;
				}

				// A null Util or an empty code never matches, so a blank backend response rejects
				// every entry, including an empty password.
				if (!string.IsNullOrEmpty(Util?.utilityCode) && entryPassword.Text == Util.utilityCode)
				{
					await settingsPage.Navigation.PushAsync(new AdminPage());
				}
				else
				{
					await PopupNavigation.Instance.PopAsync(true);
					await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "The password you entered is incorrect.\n\nPlease try again.", ErrorOptions.TEXT);
				}
			}
			else
			{
				await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "You are not connected to the internet.\n\nPlease connect to the internet and try again.", ErrorOptions.TEXT);
			}
		}

		public Utility Util
		{
			get { return util; }
			// Passing null to OnPropertyChanged signals that all properties changed, so every
			// binding refreshes.
			set { util = value; OnPropertyChanged(null); }
		}

		private async Task GetToken()
		{
			using (var client = new HttpClient())
			{
				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

				// An app property named tokenUrl overrides the built-in endpoint.
				var tokenUrl = Application.Current.Properties.ContainsKey("tokenUrl") ? Application.Current.Properties["tokenUrl"].ToString() : "https://login.microsoftonline.com/<tenant-id>/oauth2/token";
				var request = new HttpRequestMessage(HttpMethod.Post, tokenUrl);
				var grant_content = "grant_type=client_credentials&client_id=<client-id>&client_secret=<client-secret>";

				request.Content = new StringContent(grant_content, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
				using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead))
				{
					using (HttpContent content = response.Content)
					{
						// Deserialises the JSON body into a Token and keeps only access_token.
						Token = (await content.ReadAsAsync<Token>()).access_token;
					}
				}
			}
		}

		private async Task GetPassword()
		{
			await GetToken();
			// An empty control-data list makes the index below throw, which lands in the click
			// handler's catch.
			var controlData = await App.ItemRepo.GetControlData();

			using (var client = new HttpClient())
			{
				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
				client.DefaultRequestHeaders.Add("dbServer", controlData[0].ServerName);
				client.DefaultRequestHeaders.Add("dbName", controlData[0].DbName);
				var utilityUrl = Application.Current.Properties.ContainsKey("utilityUrl") ? Application.Current.Properties["utilityUrl"].ToString() : "https://backend-api.example/api-dev/utility";
				using (var response = await client.GetAsync(utilityUrl))
				{
					using (HttpContent content = response.Content)
					{
						Util = await content.ReadAsAsync<Utility>();
					}
				}
			}
		}
	}
}
