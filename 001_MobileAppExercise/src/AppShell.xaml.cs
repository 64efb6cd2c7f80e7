/*
 * Sets up the app's Shell: the constructor builds the XAML layout, registers named routes for the
 * pages, then creates one view model, shares it through App.shellModel and binds it. The help
 * command opens a given URL with the platform launcher, and the logout handler shows the login
 * page modally.
 */
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace MobileAppExercise
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public string Header;
        /// <summary>
        /// Keys are the route names used in Shell navigation; "Settlement" and "Sync" both lead to
        /// the same Sync page.
        /// </summary>
        public Dictionary<string, Type> Routes { get; private set; } = new Dictionary<string, Type>();

        /// <summary>
        /// The expression body builds a new Command on every read of the property.
        /// </summary>
        public System.Windows.Input.ICommand HelpCommand => new Command<string>(async (string url) =>
        {
            await Xamarin.Essentials.Launcher.OpenAsync(url);
        });

        public AppShell()
        {
            InitializeComponent();
            RegisterRoutes();
            var shellbinding = new AppShellViewModel();
            // Other code reaches the same view model instance through this static field.
            App.shellModel = shellbinding;

            BindingContext = shellbinding;
        }

        private void RegisterRoutes()
        {
            // Dictionary.Add throws on a repeated key, so each route name must appear only once.
            Routes.Add("Transactions", typeof(TransactionsPage));
            Routes.Add("Inventory", typeof(InventoryLandingPage));
            Routes.Add("Reports", typeof(ReportsLandingPage));
            Routes.Add("Settlement", typeof(Sync));
            Routes.Add("Customers", typeof(CustomersPage));
            Routes.Add("Items", typeof(BHItemsPage));
            Routes.Add("Settings", typeof(SettingsView));
            Routes.Add("Sync", typeof(Sync));
            Routes.Add("Print", typeof(PrintPage));
            Routes.Add("InventoryPage", typeof(InventoryPage));

            foreach (var item in Routes)
            {
                Routing.RegisterRoute(item.Key, item.Value);
            }
        }

        private async void Logout_Clicked(object sender, EventArgs e)
        {
            // Pushed modally on top of the Shell, so the Shell stays underneath rather than being
            // replaced.
            await Navigation.PushModalAsync(new LoginPage());
        }
    }
}
