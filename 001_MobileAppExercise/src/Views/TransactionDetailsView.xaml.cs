/*
 * Tabbed page for a sales transaction; CreateTransaction fills a new SlsHdr from the chosen type,
 * ship date and customer, then reads reference numbers from the app repository to assign the next
 * one and title the page.
 */
using System;
using MobileAppExercise.Models;
using MobileAppExercise.ViewModels;
using Xamarin.Forms;
using SQLite;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TransactionDetailsView : TabbedPage {
    public TransactionDetailsView(string transactionType, DateTime shipDate, Customers customer, string refNo, TransactionDetailsViewModel viewModel) {
      InitializeComponent(); }


    protected async void CreateTransaction(string transactionType, DateTime shipDate, Customers customer) {
      // CREATE SLSHDR

      SlsHdr transaction = new SlsHdr();
      transaction.CustomerId = customer.CustomerId;
      // Stored as text in the current culture's date format.
      transaction.ShipDate = shipDate.ToString();

      // Maps the type name to a one-letter code; any other name leaves Type unset.
      switch (transactionType) {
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
          break; }

      // Set RefNo and title for SlsHdr
      var allTransactions = await App.ItemRepo.GetRefNoAsync();

      // Parses the first returned RefNo and adds one, so "41" becomes "42"; a non-numeric value
      // makes Convert.ToInt32 throw.
      transaction.RefNo = (Convert.ToInt32(allTransactions[0].RefNo) + 1).ToString();
      this.Title = transactionType + ": " + transaction.RefNo;
    }
  }
}
