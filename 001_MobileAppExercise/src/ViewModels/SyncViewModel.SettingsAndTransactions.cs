/*
 * Carries out the steps of a sync with the server API. Download steps GET an endpoint under the
 * stored baseUrl with a bearer Token and database headers, adding the route header for
 * truck-specific data. They parse the JSON into models and write them through App.ItemRepo. Upload
 * steps POST the truck settings and the local inventory transactions. Each step updates Status and
 * Progress and sets its finished flag, and most also toggle IsProcessing. LoadSettings needs a
 * stored control row with a truck code. LoadTransactions must insert headers before their lines
 * and payments, because those take the ids of the stored headers.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MobileAppExercise.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Xamarin.Forms;
using System.Windows.Input;
using System.Collections.Generic;
using MobileAppExercise.Services;
using System.Net;
using System.Linq;
using System.Text;
using System.Globalization;

namespace MobileAppExercise.ViewModels
{
	public partial class SyncViewModel : BaseViewModel
	{
		private async Task LoadReasons()
		{
			IsProcessing(true);
			Status = "Connecting to Galtaro API...";
			using (var client = new HttpClient())
			{
				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
				client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
				client.DefaultRequestHeaders.Add("dbName", Settings.DbName);
				// The base address comes from Application.Current.Properties, so "baseUrl" must
				// already be stored there.
				using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "reasons"))
				using (HttpContent content = response.Content)
				{
					Status = "Loading reasons...";
					string result = await content.ReadAsStringAsync();
					JArray json = new JArray();
					try
					{
						json = JArray.Parse(result);
					}
					catch (Exception e)
					{
						string errorMessage = e.Message;
						// A body that is a single object rather than an array is wrapped in
						// brackets and parsed again as a one-element array. A body that still
						// fails to parse throws out of the method.
						result = result.Insert(0,"[");
						result += "]";
						json = JArray.Parse(result);

					}
					
					List<Models.Reason> reasonList = new List<Models.Reason>();
					// Only object elements are read. An element that fails to convert to Reason is
					// left out, and the rest are still stored.
					foreach (JObject reasonJson in json.Children<JObject>())
					{
						Models.Reason reason = new Models.Reason();
						try
						{
							reason = reasonJson.ToObject<Models.Reason>();
							reasonList.Add(reason);
						}
						catch (Exception)
						{

						}
					}
					await App.ItemRepo.InsertReasonsAsync(reasonList);
				}
			}
			// Progress marks stages of the whole sync rather than of this step. Reasons set 30.
			Progress = 30;
			IsProcessing(false);
		}

		/// <summary>
		/// Copies the local-only settings into the application properties and persists them, so
		/// they are available outside the control table.
		/// </summary>
		private async Task SaveAppSettings(bool signatureRequired, bool printLogo, string orderView, string macAddress)
		{
			Application.Current.Properties["signatureRequired"] = signatureRequired;
			Application.Current.Properties["printLogo"] = printLogo;
			Application.Current.Properties["orderView"] = orderView;
			Application.Current.Properties["macAddress"] = macAddress;
			await Application.Current.SavePropertiesAsync();
		}

		public ICommand LoadSettingsCommand { get; }

		private async Task LoadSettings()
		{
			IsProcessing(true);
			Status = "Connecting to Galtaro API...";
			List<Models.Control> control = await App.ItemRepo.GetControlData();

			// Without a stored control row that has a truck code, no request is made and the user
			// is told to set the truck code first.
			if (control.Count > 0 && control[0].TruckCode != null)
			{
				using (var client = new HttpClient())
				{
					client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
					client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
					client.DefaultRequestHeaders.Add("route", Settings.TruckCode);
					client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
					client.DefaultRequestHeaders.Add("dbName", Settings.DbName);
					using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "settings"))
					using (HttpContent content = response.Content)
					{
						Status = "Loading settings...";
						string result = await content.ReadAsStringAsync();
						// An empty body is treated as rejected credentials. The user is shown an
						// error and sent home.
						if (!result.Equals(""))
						{
							// The content is read a second time, now as a Control, after the
							// string read above has buffered it.
							Models.Control controlUpdate = await content.ReadAsAsync<Models.Control>();
							// Fields kept only on the device are copied from the stored row, so a
							// settings download does not overwrite the row id, signature and logo
							// options, printer address, database names, activation code, partner
							// type or logo data.
							controlUpdate.ControlId = control[0].ControlId;
							controlUpdate.LastSyncTime = DateTime.Now.ToString();
							controlUpdate.SignatureRequired = control[0].SignatureRequired;
							controlUpdate.PrintLogo = control[0].PrintLogo;
							controlUpdate.MacAddress = control[0].MacAddress;
							controlUpdate.ServerName = control[0].ServerName;
							controlUpdate.DbName = control[0].DbName;
							controlUpdate.activationCode = control[0].activationCode;
							controlUpdate.partnerType = control[0].partnerType;
							controlUpdate.logoZPL = control[0].logoZPL;
							controlUpdate.appVersion = DependencyService.Get<INativePages>().GetCurrentAndroidVersion();
							// A missing order view defaults to "ITEM".
							if (control[0].OrderView == null)
							{
								controlUpdate.OrderView = "ITEM";
							}
							else
							{
								controlUpdate.OrderView = control[0].OrderView;
							}
							await SaveAppSettings(controlUpdate.SignatureRequired, controlUpdate.PrintLogo, controlUpdate.OrderView, controlUpdate.MacAddress);
							await App.ItemRepo.UpdateControlAsync(controlUpdate);
							
							// Tells subscribers that new settings are stored.
							MessagingCenter.Send<SyncViewModel, string>(this, "SettingsLoaded", "test");
						}
						else
						{
							await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "Invalid credentials.\nCouldn't load Settings.", ErrorOptions.TEXT);
							page.GoHome();
						}
					}
				}
			}
			else
			{
				await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "Please set your Truck Code in Settings before loading Settings.", ErrorOptions.TEXT);
			}
			// These run on every path, including the error paths, so SettingsFinishedLoading only
			// means the step ended.
			Progress = 10;
			SettingsFinishedLoading = true;
			IsProcessing(false);
		}

		/// <summary>
		/// Same download pattern as LoadReasons, but this step leaves Progress unchanged.
		/// </summary>
		private async Task LoadSurcharges()
		{
			IsProcessing(true);
			Status = "Connecting to Galtaro API...";
			using (var client = new HttpClient())
			{
				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
				client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
				client.DefaultRequestHeaders.Add("dbName", Settings.DbName);
				using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "surcharges"))
				using (HttpContent content = response.Content)
				{
					Status = "Loading surcharges...";
					string result = await content.ReadAsStringAsync();
					JArray json = new JArray();
					try
					{
						json = JArray.Parse(result);
					}
					catch (Exception e)
					{
						string errorMessage = e.Message;
						result = result.Insert(0,"[");
						result += "]";
						json = JArray.Parse(result);

					}
					List<Models.Surcharges> surchargeList = new List<Models.Surcharges>();
					foreach (JObject surchargeJson in json.Children<JObject>())
					{
						Models.Surcharges surcharge = new Models.Surcharges();
						try
						{
							surcharge = surchargeJson.ToObject<Models.Surcharges>();
							surchargeList.Add(surcharge);
						}
						catch (Exception)
						{

						}
					}
					await App.ItemRepo.InsertSurchargesAsync(surchargeList);
				}
			}
			IsProcessing(false);
		}

		public async Task LoadTransactions()
		{
			IsProcessing(true);
			Status = "Connecting to Galtaro API...";
			List<Models.Control> control = await App.ItemRepo.GetControlData();
			if (control.Count > 0)
			{
				using (var client = new HttpClient())
				{
					client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
					client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
					client.DefaultRequestHeaders.Add("route", Settings.TruckCode);
					client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
					client.DefaultRequestHeaders.Add("dbName", Settings.DbName);
					using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "Transactions"))
					using (HttpContent content = response.Content)
					{
						Status = "Loading transactions...";
						string result = await content.ReadAsStringAsync();
						// An empty body stores nothing, but the step still finishes and sets its
						// flags below.
						if (result != "")
						{
							Log.Information("{Transactions} pulled from PC", result);

							JArray json = new JArray();
							try
							{
								json = JArray.Parse(result);
							}
							catch (Exception e)
							{
								string errorMessage = e.Message;
								result = result.Insert(0,"[");
								result += "]";
								json = JArray.Parse(result);

							}
							List<Models.SlsHdr> slshdrList = new List<Models.SlsHdr>();
							List<Models.SlsHdrDisplay> slshdrDisplayList = new List<Models.SlsHdrDisplay>();
							foreach (JObject slshdrJson in json.Children<JObject>())
							{
								Models.SlsHdr slshdr = new Models.SlsHdr();
								Models.SlsHdrDisplay slshdrDisplay = new Models.SlsHdrDisplay();
								try
								{
									slshdr = slshdrJson.ToObject<Models.SlsHdr>();
									// Downloaded headers are marked with source "PC" and print
									// flag "N".
									slshdr.Source = "PC";
									slshdr.PrtFlag = "N";
									// Keeps the header id as sent by the server, separate from the
									// SlsHdrId the local store uses.
									slshdr.originalSlsHdrId = slshdrJson.ToObject<Models.SlsHdr>().SlsHdrId;
									// The same JSON is read a second time as SlsHdrDisplay, which
									// carries the Lines and Pmts lists.
									slshdrDisplay = slshdrJson.ToObject<Models.SlsHdrDisplay>();
									slshdrList.Add(slshdr);
									// Both adds happen inside the same try, so index i refers to
									// the same transaction in both lists. The loops below rely on
									// that.
									slshdrDisplayList.Add(slshdrDisplay);
								}
								catch (Exception)
								{

								}
							}
							//Will only want to save the transaction if it hasn't been processed already (nothing returned from query)
							for (int i = 0; i < slshdrList.Count; i++)
							{
								List<Models.SlsHdr> headers = await App.ItemRepo.GetSlsHdrId(slshdrList[i].RefNo);
								if (headers.Count > 0)
								{
									//Remove the Hdr from the list if the ref exists in the db already
										slshdrList.RemoveAt(i);
										// Both lists lose the same index so they stay aligned. The
										// i - 1 step makes the loop check the element that moved
										// into slot i.
										slshdrDisplayList.RemoveAt(i);
										i = i - 1;
								}
							}
							for (int i = 0; i < slshdrDisplayList.Count; i++)
							{
								double extPrice = 0;
								// Only order transactions ("O") get a recomputed balance. Other
								// types keep the TrxBalance they arrived with.
								if (slshdrDisplayList[i].Type == "O")
								{
									for (int x = 0; x < slshdrDisplayList[i].Lines.Count; x++)
									{
										// Only lines sent without a price are priced here. Lines
										// that already have an ExtPrice are summed as they are.
										if (slshdrDisplayList[i].Lines[x].ExtPrice == 0)
										{
											List<Models.Items> itemSelected = await App.ItemRepo.GetItemByItemIdAsync(slshdrDisplayList[i].Lines[x].ItemId);
											if (itemSelected[0].Catch == "E")
											{
												// For "E" items the price is units × net price. For
												// example, 2 cases × 12 + 3 pieces = 27 units, and
												// at 1.50 gross less 0.25 off that gives 27 × 1.25 =
												// 33.75.
												slshdrDisplayList[i].Lines[x].ExtPrice = (slshdrDisplayList[i].Lines[x].CaseOrdQty * slshdrDisplayList[i].Lines[x].CaseCnt + slshdrDisplayList[i].Lines[x].OrdQty) * (slshdrDisplayList[i].Lines[x].GrossPrice - slshdrDisplayList[i].Lines[x].CentsOff);
											}
											else
											{
												// Other items also multiply by the standard weight,
												// so the same 27 units at 1.25 with StdWgt 2 give
												// 67.5.
												slshdrDisplayList[i].Lines[x].ExtPrice = (slshdrDisplayList[i].Lines[x].CaseOrdQty * slshdrDisplayList[i].Lines[x].CaseCnt + slshdrDisplayList[i].Lines[x].OrdQty) * (slshdrDisplayList[i].Lines[x].GrossPrice - slshdrDisplayList[i].Lines[x].CentsOff) * itemSelected[0].StdWgt;
											}
										}
										extPrice += slshdrDisplayList[i].Lines[x].ExtPrice;
									}
									// The line total is rounded to cents, with midpoints rounded
									// away from zero.
									slshdrList[i].TrxBalance = Math.Round(extPrice, 2, MidpointRounding.AwayFromZero);
								}
							}
							// Headers are stored first, because lines and payments need the local
							// ids those headers receive.
							await App.ItemRepo.InsertSlsHdrTransAsync(slshdrList);
							for (int i = 0; i < slshdrDisplayList.Count; i++)
							{
								// Each stored header is found again by RefNo, so its local
								// SlsHdrId and originalSlsHdrId can be copied onto its lines and
								// payments.
								List<Models.SlsHdr> headers = await App.ItemRepo.GetSlsHdrId(slshdrList[i].RefNo);
								for (int j = 0; j < slshdrDisplayList[i].Lines.Count; j++)
								{
									
									slshdrDisplayList[i].Lines[j].originalSlsHdrId = headers[0].originalSlsHdrId;
									slshdrDisplayList[i].Lines[j].SlsHdrId = headers[0].SlsHdrId;
									
									Log.Information("Setting SlsHdrId for {@LineItem}", slshdrDisplayList[i].Lines[j]);
								}
								for (int j = 0; j < slshdrDisplayList[i].Pmts.Count; j++)
								{

									slshdrDisplayList[i].Pmts[j].originalSlsHdrId = headers[0].originalSlsHdrId;
									slshdrDisplayList[i].Pmts[j].SlsHdrId = headers[0].SlsHdrId;

									Log.Information("Setting SlsHdrId for {@LineItem}", slshdrDisplayList[i].Pmts[j]);
								}
							}
							for (int i = 0; i < slshdrDisplayList.Count; i++)
							{
								// Lines are passed with their transaction's type for the insert.
								await App.ItemRepo.InsertSlsLinTransAsync(slshdrDisplayList[i].Lines, slshdrDisplayList[i].Type);
							}
							for (int i = 0; i < slshdrDisplayList.Count; i++)
							{
								await App.ItemRepo.InsertSlsPayTransAsync(slshdrDisplayList[i].Pmts);
							}
						}
					}
				}
			}
			else
			{
				await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "Please set your Truck Code in Settings before loading Settings.", ErrorOptions.TEXT);
			}
			// Refreshes the shell header and records the stage even when nothing new was stored.
			App.shellModel.SetHeader();
			Progress = 80;
			TransactionsFinishedLoading = true;
			IsProcessing(false);
		}

		public ICommand LoadTruckItemsCommand { get; }

		private async Task LoadTruckItems()
		{
			IsProcessing(true);
			Status = "Connecting to Galtaro API...";
			List<Models.Control> control = await App.ItemRepo.GetControlData();
			using (var client = new HttpClient())
			{
				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
				client.DefaultRequestHeaders.Add("route", Settings.TruckCode);
				client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
				client.DefaultRequestHeaders.Add("dbName", Settings.DbName);
				using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "truckItem"))
				using (HttpContent content = response.Content)
				{
					Status = "Loading truck items...";
					string result = await content.ReadAsStringAsync();
					JArray json = new JArray();
					try
					{
						json = JArray.Parse(result);
					}
					catch (Exception e)
					{
						string errorMessage = e.Message;
						result = result.Insert(0,"[");
						result += "]";
						json = JArray.Parse(result);

					}
					List<Models.TruckItem> truckItemList = new List<Models.TruckItem>();
					foreach (JObject truckItemJson in json.Children<JObject>())
					{
						Models.TruckItem truckItem = new Models.TruckItem();
						try
						{
							truckItem = truckItemJson.ToObject<Models.TruckItem>();
							truckItemList.Add(truckItem);
						}
						catch (Exception)
						{

						}
					}
					// Stores whatever objects converted; Progress 100 then marks the last download
					// stage.
					await App.ItemRepo.InsertTruckItemsAsync(truckItemList);
				}
			}
			Progress = 100;
			InventoryFinishedLoading = true;
			IsProcessing(false);
		}

		public int GetAttr(int value)
		{
			if (value == 0)
			{
				return 0;
			}
			else
			{
				return value;
			}
		}

		public async Task<bool> SendSettings()
		{
			List<Models.Control> controlData = await App.ItemRepo.GetControlData();
			var sent = true;
			Status = "Sending settings...";
			using (var client = new HttpClient())
			{
				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
				client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
				client.DefaultRequestHeaders.Add("dbName", Settings.DbName);
				client.DefaultRequestHeaders.Add("route", Settings.TruckCode);
				var request = new HttpRequestMessage
				{
					Method = HttpMethod.Post,
					RequestUri = new Uri(Application.Current.Properties["baseUrl"].ToString() + "Settings"),
				};
				// The JSON is built as text. The numbers go in with ToString and the truck code
				// and app version in quotes, so StartRef 100 appears as "StartRef": 100. It uses
				// controlData[0], so a stored control row must exist.
				var body = "{\r\n" +
					"\"TruckRteWhseId\": " + Settings.TruckRteWhseId.ToString() + ",\r\n" +
					"\"TruckCode\": \"" + Settings.TruckCode + "\",\r\n" +
					"\"StartRef\": " + Settings.StartRef.ToString() + ",\r\n" +
					"\"NextRef\": " + Settings.NextRef.ToString() + ",\r\n" +
					"\"EndRef\": " + Settings.EndRef.ToString() + ",\r\n" +
					"\"AppVersion\": \"" + controlData[0].appVersion + "\"\r\n" +
					"}";

				request.Content = new StringContent(body, Encoding.UTF8, "application/json");
				using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead))
				using (HttpContent content = response.Content)
				{
					var statusCode = response.StatusCode.ToString();
					var result = await content.ReadAsStringAsync();

					// Any status other than 200 OK counts as a failure. The method then logs the
					// body, alerts the user and returns false.
					if (statusCode != "OK")
					{
						Log.Warning("Failed to send {Settings} to PC", body);
						sent = false;
						await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error trying to send settings.", ErrorOptions.TEXT);
					}
					else
					{
						Log.Information("Sent {Settings} to PC", body);
					}
				}
			}
			// Progress and the sent flag are set whether or not the post succeeded; the return
			// value carries the result.
			Progress = 33;
			SettingsFinishedSending = true;
			return sent;
		}

		public async Task<int> SendInvTransactions()
		{
			Status = "Sending inventory transactions...";
			List<Models.InvTrx> invTrxs;
			invTrxs = await App.ItemRepo.GetAllInventory();
			var transSent = 0;
			var body = "[";
			var serialString = "";
			foreach (var transaction in invTrxs)
			{
				transSent++;
				var invTrx = await App.ItemRepo.GetInvTrxById(transaction.InvTrxId);
				// A comma goes before every object after the first, so two transactions give "[
				// {…}, {…} ]".
				if (invTrxs.Count > 1 && transSent > 1)
				{
					body += ",";
				}

				// JsonConvert.ToString quotes and escapes text fields, with null sent as "".
				// Decimal values use the invariant culture, so 2.5 is written as 2.5 on any device
				// locale.
				body += "\r\n" +
				"{\r\n" +
				"  \"TruckRteWhseId\": " + transaction.TruckRteWhseId + ",\r\n" +
				"  \"TrxDate\": " + JsonConvert.ToString(transaction.TrxDate ?? "") + ",\r\n" +
				"  \"Type\": " + JsonConvert.ToString(transaction.Type ?? "") + ",\r\n" +
				"  \"ItemId\": " + transaction.ItemId + ",\r\n" +
				"  \"Qty\": " + transaction.Qty + ",\r\n" +
				"  \"Cost\": " + transaction.Cost.ToString(CultureInfo.InvariantCulture) + ",\r\n" +
				"  \"Weight\": " + transaction.Weight.ToString(CultureInfo.InvariantCulture) + ",\r\n" +
				"  \"CaseQty\": " + transaction.CaseQty + ",\r\n" +
				"  \"CW\": " + JsonConvert.ToString(transaction.CW ?? "") + ",\r\n" +
				"  \"BW\": " + transaction.BW.ToString(CultureInfo.InvariantCulture) + ",\r\n" +
				"  \"Price\": " + transaction.Price.ToString(CultureInfo.InvariantCulture) + ",\r\n" +
				"  \"PUM\": " + JsonConvert.ToString(transaction.PUM ?? "") + ",\r\n" +
				"  \"PACK\": " + transaction.PACK + ",\r\n" +
				"  \"InvoiceRef\": " + transaction.InvoiceRef;

				// The serial numbers for the transaction and its item become a "Serials" array
				// inside the same object.
				List<Models.InvSer> invSerList = await App.ItemRepo.FindInvSersByTrxIdItemId(transaction.InvTrxId, transaction.ItemId);
				var j = 0;
				serialString = "\"Serials\":\r\n[\r\n";
				foreach (var serial in invSerList)
				{
					if (j > 0)
					{
						serialString += ",\r\n";
					}
				
					serialString +=
							"{\r\n" +
							" \"ItemId\": " + serial.ItemId + ",\r\n" +
							" \"TruckRteWhseId\": " + serial.TruckRteWhseId + ",\r\n" +
							" \"Type\": " + JsonConvert.ToString(serial.Type ?? "") + ",\r\n" +
							" \"PcQty\": " + serial.PcQty + ",\r\n" +
							" \"ToTruckRteWhseId\": " + serial.ToTruckRteWhseId + ",\r\n" +
							" \"Serial\": " + JsonConvert.ToString(serial.Serial ?? "") + "\r\n" +
							"}";
					j++;
				}
				// Only with serials is a comma, the array and the closing brace added. Otherwise
				// the object is closed right after InvoiceRef.
				if (j > 0)
				{
					body += ",\r\n";
					body = body + serialString + "\r\n]\r\n}";
				}
				else
				{
					body += "\r\n}";
				}
				
			}
				// Closes the array. With no transactions the body is "[\r\n]", and it is still
				// posted.
				body += "\r\n]";
				using (var client = new HttpClient())
				{
					client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
					client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
					client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
					client.DefaultRequestHeaders.Add("dbName", Settings.DbName);
					client.DefaultRequestHeaders.Add("route", Settings.TruckCode);
					client.DefaultRequestHeaders.Add("partnertype", Settings.partnerType);
					var request = new HttpRequestMessage
					{
						Method = HttpMethod.Post,
						RequestUri = new Uri(Application.Current.Properties["baseUrl"].ToString() + "inventoryTrx"),
					};

					request.Content = new StringContent(body, Encoding.UTF8, "application/json");
					using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead))
					using (HttpContent content = response.Content)
					{
						var statusCode = response.StatusCode.ToString();
						var result = await content.ReadAsStringAsync();
						if (statusCode != "OK")
						{
							Log.Warning("Failed to send {InventoryTransactions} to PC", body);
							await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "There was an error trying to send inventory transactions.", ErrorOptions.TEXT);
						}
						else
						{
							// Local inventory transactions are deleted only after a 200 response.
							// On failure they stay and are sent again by the next call.
							await App.ItemRepo.DeleteAllInvTrx();
							Log.Warning("Sent {InventoryTransactions} to PC", body);
						}
					}
				}

			Progress = 66;
			InventoryFinishedSending = true;
			// Returns the number of transactions put in the body, whether or not the post
			// succeeded.
			return transSent;
		}
	}
}
