/*
 * Lets the user create a new sales transaction header or edit an existing one, then sends them to
 * the next step for that transaction's type. The parameterless constructor starts a new
 * transaction. The constructor that takes an id turns on editing, and that flag decides whether
 * Next_Clicked updates the stored header or inserts a new one. The customer comes from popups that
 * are given this page and its view model, or from a list that is filtered as the user types;
 * either way it ends up in selectedCustomer. Next_Clicked reads selectedCustomer and
 * TransactionType, validates the fields, saves through App.ItemRepo and then opens the line item,
 * return reason or payment screen.
 */
using FreshMvvm;
using MobileAppExercise.Models;
using MobileAppExercise.PopupViews;
using MobileAppExercise.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Serilog;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static MobileAppExercise.ViewModels.NewTransactionsPageViewModel;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewTransactionPage : ContentPage
    {
        /// <summary>
        /// Reloaded from the repository each time the page appears.
        /// </summary>
        List<Customers> customers;
        /// <summary>
        /// Null until a customer is picked in the list, and cleared again when the entry text is
        /// shortened; while it is null, Next_Clicked will not create a new transaction.
        /// </summary>
        public Customers selectedCustomer;
        NewTransactionsPageViewModel viewModel;
        string[] strTransactionType = { 
            "Order", "Invoice", "Return", "Payment",
        };
        /// <summary>
        /// True only when the page was built with a header id; Next_Clicked then updates that
        /// header instead of inserting one.
        /// </summary>
        bool editing;
        int slshdrId;
        /// <summary>
        /// Holds a display name such as "Order". Next_Clicked maps "Invoice", "Order", "Payment"
        /// and "Return" to the codes I, O, P and R, and any other non-empty value leaves the new
        /// header's Type unset.
        /// </summary>
        public string TransactionType;
        public NewTransactionPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new NewTransactionsPageViewModel(this);
            NavigationPage.SetHasBackButton(this, true);
            btnConfirm.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeSolid");
        }

        /// <summary>
        /// Editing mode: the view model is built around the existing header id, which is also kept
        /// for the update and lookup in Next_Clicked.
        /// </summary>
        public NewTransactionPage(int slshdrId)
        {
            InitializeComponent();
            BindingContext = viewModel = new NewTransactionsPageViewModel(slshdrId, this);
            NavigationPage.SetHasBackButton(this, true);
            this.slshdrId = slshdrId;
            editing = true;
            Log.Information("Editing transaction {SlsHdrId}", slshdrId);
        }

        /// <summary>
        /// Applies the same icon font to btnConfirm that the parameterless constructor sets.
        /// </summary>
        public void SetFontFamily()
        {
            btnConfirm.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeSolid");
        }

        /// <summary>
        /// Goes back to the transactions list only if the user confirms the alert. The list is
        /// opened with animation turned off.
        /// </summary>
        public async void MoveBack()
        {
            IDisplayAlert displayAlert = DependencyService.Get<IDisplayAlert>();
            if (await displayAlert.DisplayErrorPlayAudioFile("XtremeError.wav", "Attention", "Are you sure you want to go back?", 2))
            {
                await Shell.Current.GoToAsync("//TransactionsPage", false);
            }
        }

        protected override async void OnAppearing()
        {
            customers = await App.ItemRepo.GetAllCustomersAsync();
        }

        async void TapGestureRecognizer_CustomersTapped(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new PopupViews.CustomersPopupView(this, this.viewModel), true);
        }


        async void Customers_Clicked(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new PopupViews.CustomersPopupView(this, this.viewModel), true);
        }

        /// <summary>
        /// The event also fires with a null item when the selection is cleared, so that case is
        /// ignored. The label shows the customer as "code: name", for example "12: Acme".
        /// </summary>
        async void CustomersListView_ItemSelected(System.Object sender, SelectedItemChangedEventArgs e)
        {
            Customers customer = e.SelectedItem as Customers;

            if (customer == null)
            {
                return;
            }
            lblCustomer.Text = customer.CustomerCode + ": " + customer.Name;
            selectedCustomer = new Customers();
            selectedCustomer = customer;
        }

        public async void LoadCustomers()
        {
            List<Customers> allCustomers = await App.ItemRepo.GetAllCustomersAsync();
            CustomersListView.ItemsSource = allCustomers;
        }

        /// <summary>
        /// An empty entry hides the list. Otherwise the list first shows only case-insensitive
        /// exact matches on name or code. If there is not exactly one exact match, it falls back to
        /// substring matches. For example, with codes 12 and 123, typing "12" shows only 12, while
        /// typing "1" has no exact match and shows both.
        /// </summary>
        async void CustomersEntry_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                this.CustomersListView.IsVisible = true;

                // reset the selected customer when PO customer, so new customer wont register as a sale to previously selected customer
                if (e.OldTextValue != null && selectedCustomer != null && e.OldTextValue.Contains(e.NewTextValue) && e.OldTextValue != null)
                {
                    this.selectedCustomer = null;
                    this.viewModel.SelectedCustomerText = "";
                }

                List<Customers> allCustomers = await App.ItemRepo.GetAllCustomersAsync();
                CustomersListView.ItemsSource = allCustomers.Where(x => x.Name.ToLower().Equals(e.NewTextValue.ToLower()) || x.CustomerCode.ToString().ToLower().Equals(e.NewTextValue.ToLower()));

                if (allCustomers.Where(x => x.Name.ToLower().Equals(e.NewTextValue.ToLower()) || x.CustomerCode.ToString().ToLower().Equals(e.NewTextValue.ToLower())).ToList().Count != 1)
                {
                    allCustomers = await App.ItemRepo.GetAllCustomersAsync();
                    CustomersListView.ItemsSource = allCustomers.Where(x => x.Name.ToLower().Contains(e.NewTextValue.ToLower()) || x.CustomerCode.ToString().ToLower().Contains(e.NewTextValue.ToLower()));
                }
            }
            else
            {
                this.CustomersListView.IsVisible = false;
            }
        }


        /// <summary>
        /// Each failed check shows its own alert in turn, so several alerts can appear one after
        /// another. Nothing is saved unless every check passes.
        /// </summary>
        async void Next_Clicked(System.Object sender, System.EventArgs e)
        {
            SlsHdr transaction;

            if (editing)
            {
                bool valid = true;

                // PO may be at most 25 characters and Comments at most 80. A null field counts as
                // valid.
                if (PO.Text != null && PO.Text.Length > 25)
                {
                    valid = false;
                    IDisplayAlert displayAlert = DependencyService.Get<IDisplayAlert>();
                    await displayAlert.DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "PO cannot be more than 25 characters.", ErrorOptions.TEXT);
                }

                if (Comments.Text != null && Comments.Text.Length > 80)
                {
                    valid = false;
                    IDisplayAlert displayAlert = DependencyService.Get<IDisplayAlert>();
                    await displayAlert.DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "Comments cannot be more than 80 characters.", ErrorOptions.TEXT);
                }

                if (valid)
                {
                    // Takes the first row returned for the stored id.
                    transaction = (await App.ItemRepo.GetSlsHdrById(slshdrId))[0];
                    // An unprinted header (PrtFlag "N") or any order gets the full update
                    // including the ship date, then goes on to its type's next step. Any other
                    // header only has PO and comments updated and returns to the list with a
                    // success alert.
                    if (transaction.PrtFlag == "N" || transaction.Type == "O")
                    {
                        await App.ItemRepo.UpdateSLsHdr(slshdrId, shipDate.Date.ToString("yyyy-MM-dd"), PO.Text, Comments.Text);

                        if (transaction.Type == "I" || transaction.Type == "O")
                        {
                            await Navigation.PushAsync(new LineItemPage(slshdrId));
                        }
                        else if (transaction.Type == "R")
                        {
                            await PopupNavigation.Instance.PushAsync(new ReasonPopupView(slshdrId, true), true);
                        }
                        else if (transaction.Type == "P")
                        {
                            await Navigation.PushAsync(new PaymentPage(slshdrId));
                        }
                    }
                    else
                    {
                        await App.ItemRepo.UpdateSLsHdr(slshdrId, PO.Text, Comments.Text);
                        IDisplayAlert displayAlert = DependencyService.Get<IDisplayAlert>();
                        await displayAlert.DisplayErrorPlayAudioFile("XtremeSuccess.wav", "Success", "Transaction was updated.", ErrorOptions.TEXT);
                        await Shell.Current.GoToAsync("//TransactionsPage");

                    }

                }

            }
            else
            {
                bool valid = true;

                if (PO.Text != null && PO.Text.Length > 25)
                {
                    valid = false;
                    IDisplayAlert displayAlert = DependencyService.Get<IDisplayAlert>();
                    await displayAlert.DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "PO cannot be more than 25 characters.", ErrorOptions.TEXT);
                }

                if (Comments.Text != null && Comments.Text.Length > 80)
                {
                    valid = false;
                    IDisplayAlert displayAlert = DependencyService.Get<IDisplayAlert>();
                    await displayAlert.DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "Comments cannot be more than 80 characters.", ErrorOptions.TEXT);
                }

                // These two checks apply only to new transactions, because an edited header
                // already has a customer and a type.
                if (TransactionType == null || TransactionType == "")
                {
                    valid = false;
                    IDisplayAlert displayAlert = DependencyService.Get<IDisplayAlert>();
                    await displayAlert.DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "Please select a Transaction Type.", ErrorOptions.TEXT);
                }

                if (selectedCustomer == null)
                {
                    valid = false;
                    IDisplayAlert displayAlert = DependencyService.Get<IDisplayAlert>();
                    await displayAlert.DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "Please select a Customer.", ErrorOptions.TEXT);
                }

                if (valid)
                {
                    // Dates are stored as "yyyy-MM-dd" strings and the time as "HH:mm:ss".
                    // Department, salesman and the customer id come from the selected customer.
                    transaction = new SlsHdr();
                    transaction.CustomerId = this.selectedCustomer.CustomerId;
                    transaction.ShipDate = shipDate.Date.ToString("yyyy-MM-dd");
                    transaction.TrxDate = DateTime.Now.ToString("yyyy-MM-dd");
                    transaction.TrxTime = DateTime.Now.ToString("HH:mm:ss");
                    transaction.DeptId = Convert.ToInt32(this.selectedCustomer.DeptId);
                    transaction.SalesmanId = this.selectedCustomer.SlsmanId;
                    transaction.PO = PO.Text;
                    transaction.Comments = Comments.Text;
                    // The warehouse id is read from the first row of the control data.
                    List<Control> control = await App.ItemRepo.GetControlData();
                    transaction.TruckRteWhseId = control[0].TruckRteWhseId;
                    transaction.Source = "M";
                    // Source "M" and PrtFlag "N" mark the header as unprinted, so editing it later
                    // takes the full-update path.
                    transaction.PrtFlag = "N";

                    switch (TransactionType)
                    {
                        case "Invoice":
                            transaction.Type = "I";
                            break;
                        case "Order":
                            transaction.Type = "O";
                            break;
                        case "Payment":
                            transaction.Type = "P";
                            break;
                        case "Return":
                            transaction.Type = "R";
                            break;
                    }

                    List<SlsHdr> newSlsHdr = await App.ItemRepo.GetRefNoAsync();
                    // The reference number is stored as text on the header. After the insert it is
                    // used to look up the header's generated SlsHdrId.
                    int refNo = await App.ItemRepo.GetRefNo();
                    transaction.RefNo = refNo.ToString();
                    transaction.TrxBalance = 0;
                    // A result greater than zero counts as success. Otherwise the failure is
                    // logged, the user is alerted, and the method stops without navigating.
                    if (await App.ItemRepo.InsertSlsHdrAsync(transaction) > 0)
                    {
                        newSlsHdr = await App.ItemRepo.GetSlsHdrId(transaction.RefNo);
                        Log.Information("New transaction {@Transaction} for {@Customer}", transaction, selectedCustomer);
                    }
                    else
                    {
                        Log.Warning("Failed to create new transaction {@Transaction} for {@Customer}", transaction, selectedCustomer);
                        await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("XtremeError.wav", "Error", "There was an error processing your request.", ErrorOptions.TEXT);
                        return;
                    }

                    // The id is taken from the first header returned for the reference number.
                    // Invoices and orders go to line items, returns go to the reason popup, and
                    // payments go to the payment page.
                    if (transaction.Type == "I" || transaction.Type == "O")
                    {
                        await Navigation.PushAsync(new LineItemPage(newSlsHdr[0].SlsHdrId));
                    }
                    else if (transaction.Type == "R")
                    {
                        await PopupNavigation.Instance.PushAsync(new ReasonPopupView(newSlsHdr[0].SlsHdrId, true), true);
                    }
                    else if (transaction.Type == "P")
                    {
                        await Navigation.PushAsync(new PaymentPage(newSlsHdr[0].SlsHdrId));
                    }
                }
            }
        }

        /// <summary>
        /// Focusing the ship date picker opens it, so the icon behaves like a tap on the date.
        /// </summary>
        private void DatePickerIcon_Clicked(object sender, EventArgs e)
        {
            this.shipDate.Focus();
        }

        /// <summary>
        /// Clears the view model's customer text before the picker popup opens.
        /// </summary>
        private async void Customer_Tapped(object sender, EventArgs e)
        {
            this.viewModel.SelectedCustomerText = "";
            await PopupNavigation.Instance.PushAsync(new PopupViews.CustomersPopupView(this, this.viewModel), true);
        }

        /// <summary>
        /// The type popup is given this page and the view model.
        /// </summary>
        private async void TransactionType_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new PopupViews.TransactionsTypePopupView(this, this.viewModel), true);
        }

        /// <summary>
        /// Same behaviour as the date picker icon.
        /// </summary>
        private void ShipDate_Tapped(object sender, EventArgs e)
        {
            this.shipDate.Focus();
        }
    }

}
