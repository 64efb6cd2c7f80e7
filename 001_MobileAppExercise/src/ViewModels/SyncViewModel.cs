using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using MobileAppExercise.Models;

namespace MobileAppExercise.ViewModels
{ 
    public partial class SyncViewModel : BaseViewModel
    {
        async Task LoadInvoiceStyles()
        {
            //Get all invoice styles info
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            string strContent;
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "invoiceStyles"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading invoice styles...";

                        JArray json;
                        List<Models.InvoiceStylesJSON.Root> jsonList = new List<Models.InvoiceStylesJSON.Root>();

                        strContent = await content.ReadAsStringAsync();
                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }


                        foreach (JObject obj in json.Children<JObject>())
                        {
                            Models.InvoiceStylesJSON.Root temp = new Models.InvoiceStylesJSON.Root();
                            try
                            {
                                temp = obj.ToObject<Models.InvoiceStylesJSON.Root>();
                                jsonList.Add(temp);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        List<Models.InvoiceStyles> invoiceStylesList = new List<Models.InvoiceStyles>();
                        foreach (Models.InvoiceStylesJSON.Root i in jsonList)
                        {
                            Models.InvoiceStyles invoiceStyles = new Models.InvoiceStyles();
                            invoiceStyles.invoiceStyleId = i.invoiceStyleId;
                            invoiceStyles.invoiceStyleName = i.invoiceStyleName;
                            invoiceStyles.showBarcodes = i.showBarcodes;
                            invoiceStyles.showChainComments = i.showChainComments;
                            invoiceStyles.showComments = i.showComments;
                            invoiceStyles.showCustComments = i.showCustComments;
                            invoiceStyles.showDisclaimer = i.showDisclaimer;
                            invoiceStyles.casePricing = i.casePricing;

                            invoiceStylesList.Add(invoiceStyles);

                        }

                        List<Models.Columns> columns = new List<Models.Columns>();
                        foreach (Models.InvoiceStylesJSON.Root obj in jsonList)
                        {
                            for (int i = 0; i < obj.Columns.Count; i++)
                            {
                                Models.Columns column = new Models.Columns();
                                column.invoiceStyleId = obj.Columns[i].invoiceStyleId;
                                column.fieldName = obj.Columns[i].fieldName;
                                column.uniqueFieldName = obj.Columns[i].uniqueFieldName;
                                column.fieldSequence = obj.Columns[i].fieldSequence;
                                column.fieldLabel = obj.Columns[i].fieldLabel;
                                column.fieldAlignment = obj.Columns[i].fieldAlignment;

                                columns.Add(column);
                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertInvoiceStyles(invoiceStylesList);
                        await App.ItemRepo.InsertColumns(columns);

                        strContent = strContent.Replace("$", string.Empty);
                        strContent = strContent.Remove(strContent.Length - 1, 1);
                        if (!(strContent != ""))
                        {
                            await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile(@"GaltaroError.wav", "Error", "Couldn't load Invoice Design.", 1);
                        }
                    }
                }
            }
            IsProcessing(false);
        }

        public ICommand LoadItemsCommand { get; }
        async Task LoadItems()
        {
            //Get all items info
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "Items"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading items...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;
                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<Items> result = new List<Items>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            Items temp = new Items();
                            try
                            {
                                temp = obj.ToObject<Items>();
                                result.Add(temp);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertItemsAsync(result);

                        List<Models.ItemsDisplay> itemsDisplayResult = new List<Models.ItemsDisplay>();

                        foreach (JObject obj in json.Children<JObject>())
                        {
                            Models.ItemsDisplay temp = new Models.ItemsDisplay();
                            try
                            {
                                temp = obj.ToObject<Models.ItemsDisplay>();
                                itemsDisplayResult.Add(temp);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        await App.ItemRepo.InsertItemsDisplayAsync(itemsDisplayResult);
                    }
                }
            }
            Progress = 60;
            ItemsFinishedLoading = true;
            IsProcessing(false);
        }

        public ICommand LoadItemPricingCommand { get; }
        async Task LoadItemPricing()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);
                client.DefaultRequestHeaders.Add("Connection", "Keep-Alive");

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "ItemPricing"))
                {
                    using (var content = response.Content)
                    {

                        Status = "Loading item pricing...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;
                        List<ItemPricing> jsonList = new List<ItemPricing>();

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        foreach (JObject obj in json.Children<JObject>())
                        {
                            ItemPricing temp = new ItemPricing();
                            try
                            {
                                temp = obj.ToObject<ItemPricing>();
                                jsonList.Add(temp);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertItemPricingAsync(jsonList);
                    }
                }
            }
            Progress = 70;
            IsProcessing(false);
        }

        public ICommand LoadItemCatCommand { get; }
        async Task LoadItemCat()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "itemCategories"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading item categories...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<ItemCategories> result = new List<ItemCategories>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            ItemCategories temp = new ItemCategories();
                            try
                            {
                                temp = obj.ToObject<ItemCategories>();
                                result.Add(temp);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertItemCategories(result);
                    }
                }
            }
            Progress = 20;
            IsProcessing(false);
        }

        public ICommand LoadChainsCommand { get; }
        async Task LoadChains()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "chains"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading chains...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<Chains> result = new List<Chains>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            Chains temp = new Chains();
                            try
                            {
                                temp = obj.ToObject<Chains>();
                                result.Add(temp);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertChainsAsync(result);
                    }
                }
            }
            IsProcessing(false);
        }

        async Task LoadChainItems()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "ChainItems"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading chain items...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<ChainItems> result = new List<ChainItems>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            ChainItems temp = new ChainItems();
                            try
                            {
                                temp = obj.ToObject<ChainItems>();
                                result.Add(temp);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertChainItemsAsync(result);
                    }
                }
            }
            IsProcessing(false);
        }

        async Task LoadDepts()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "depts"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading departments...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<Depts> result = new List<Depts>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            Depts temp = new Depts();
                            try
                            {
                                temp = obj.ToObject<Depts>();
                                result.Add(temp);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertDeptsAsync(result);
                    }
                }
            }
            IsProcessing(false);
        }

        async Task LoadOpenAR()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "openAR"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading open ar...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<OpenAR> result = new List<OpenAR>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            OpenAR temp = new OpenAR();
                            try
                            {
                                temp = obj.ToObject<OpenAR>();
                                result.Add(temp);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertOpenARAsync(result);
                    }
                }
            }
            IsProcessing(false);
        }

        public ICommand LoadOrdersCommand { get; }
        public async Task LoadOrders()
        {
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";

            List<Control> tempResult = await App.ItemRepo.GetControlData();
            if (tempResult.Count > 0)
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    client.DefaultRequestHeaders.Add("route", Settings.TruckCode);
                    client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                    client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                    using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "Orders"))
                    {
                        using (var content = response.Content)
                        {
                            Status = "Loading orders...";
                            var strContent = await content.ReadAsStringAsync();
                            if (strContent != "")
                            {
                                JArray json;
                                json = new JArray();
                                try
                                {
                                    json = JArray.Parse(strContent);
                                }
                                catch (Exception e1)
                                {
                                    var errmsg = e1.Message;
                                    strContent = strContent.Insert(0, "[");
                                    strContent += "]";
                                    json = JArray.Parse(strContent);
                                }

                                List<SlsHdr> slshdrList = new List<SlsHdr>();
                                List<SlsHdrDisplay> slshdrDisplayList = new List<SlsHdrDisplay>();

                                foreach (JObject obj in json.Children<JObject>())
                                {
                                    SlsHdr slshdr = new SlsHdr();
                                    SlsHdrDisplay orderdisplay = new SlsHdrDisplay();
                                    try
                                    {
                                        slshdr = obj.ToObject<SlsHdr>();
                                        slshdr.Source = "PC";
                                        slshdrList.Add(slshdr);

                                        orderdisplay = obj.ToObject<SlsHdrDisplay>();
                                        slshdrDisplayList.Add(orderdisplay);
                                    }
                                    catch (Exception e1)
                                    {

                                    }
                                }

                                for (var i = 0; i < slshdrList.Count; i++)
                                {
                                    if ((await App.ItemRepo.GetSlsHdrId(slshdrList[i].RefNo)).Count > 0)
                                    {
                                        slshdrList.RemoveAt(i);
                                        slshdrDisplayList.RemoveAt(i);
                                        i -= 1;
                                    }
                                }

                                for (var i = 0; i < slshdrDisplayList.Count; i++)
                                {
                                    var extPrice = 0.0;
                                    for (var j = 0; j < slshdrDisplayList[i].Lines.Count; j++)
                                    {
                                        if (slshdrDisplayList[i].Lines[j].ExtPrice == 0)
                                        {
                                            List<Items> ii = await App.ItemRepo.GetItemByItemIdAsync(slshdrDisplayList[i].Lines[j].ItemId);
                                            if (ii[0].Catch == "E")
                                            {
                                                slshdrDisplayList[i].Lines[j].ExtPrice = (slshdrDisplayList[i].Lines[j].CaseOrdQty * slshdrDisplayList[i].Lines[j].CaseCnt + slshdrDisplayList[i].Lines[j].OrdQty) * (slshdrDisplayList[i].Lines[j].GrossPrice - slshdrDisplayList[i].Lines[j].CentsOff);
                                            }
                                            else
                                            {
                                                slshdrDisplayList[i].Lines[j].ExtPrice = (slshdrDisplayList[i].Lines[j].CaseOrdQty * slshdrDisplayList[i].Lines[j].CaseCnt + slshdrDisplayList[i].Lines[j].OrdQty) * (slshdrDisplayList[i].Lines[j].GrossPrice - slshdrDisplayList[i].Lines[j].CentsOff) * ii[0].StdWgt;
                                            }
                                        }
                                        extPrice += slshdrDisplayList[i].Lines[j].ExtPrice;
                                    }
                                    slshdrList[i].TrxBalance = Math.Round(extPrice, 2, MidpointRounding.AwayFromZero);
                                }

                                await App.ItemRepo.InsertSlsHdrTransAsync(slshdrList);

                                for (var i = 0; i < slshdrDisplayList.Count; i++)
                                {
                                    List<SlsHdr> result2 = await App.ItemRepo.GetSlsHdrId(slshdrList[i].RefNo);
                                    for (var j = 0; j < slshdrDisplayList[i].Lines.Count; j++)
                                    {
                                        slshdrDisplayList[i].Lines[j].SlsHdrId = result2[0].SlsHdrId;
                                    }
                                }

                                for (var i = 0; i < slshdrDisplayList.Count; i++)
                                {
                                    await App.ItemRepo.InsertSlsLinTransAsync(slshdrDisplayList[i].Lines, slshdrDisplayList[i].Type);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile(@"GaltaroError.wav", "Error", "Please set your Truck Code in Settings before loading Settings.", 1);
            }

            IsProcessing(false);
        }
        public ICommand LoadPromotionsCommand { get; }
        async Task LoadPromotions()
        {
            //Get all promotions info
            IsProcessing(true);
            Status = "Connecting to Galtaro API...";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.DefaultRequestHeaders.Add("dbServer", Settings.ServerName);
                client.DefaultRequestHeaders.Add("dbName", Settings.DbName);

                using (var response = await client.GetAsync(Application.Current.Properties["baseUrl"].ToString() + "Promotions"))
                {
                    using (var content = response.Content)
                    {
                        Status = "Loading promotions...";
                        string strContent = await content.ReadAsStringAsync();

                        JArray json;

                        json = new JArray();
                        try
                        {
                            json = JArray.Parse(strContent);
                        }
                        catch (Exception e1)
                        {
                            var errmsg = e1.Message;
                            strContent = strContent.Insert(0, "[");
                            strContent += "]";
                            json = JArray.Parse(strContent);
                        }

                        List<Promotions> result = new List<Promotions>();
                        foreach (JObject obj in json.Children<JObject>())
                        {
                            Promotions temp = new Promotions();
                            try
                            {
                                temp = obj.ToObject<Promotions>();
                                result.Add(temp);
                            }
                            catch (Exception e1)
                            {

                            }
                        }

                        //insert items into database
                        await App.ItemRepo.InsertPromotionsAsync(result);



                    }
                }
            }
            Progress = 90;
            IsProcessing(false);
        }
    }
}
