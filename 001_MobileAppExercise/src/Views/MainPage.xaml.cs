/*
 * Shows a master/detail shell where a menu id passed to NavigateFromMenu picks the page for the
 * detail pane. Each call empties the page map, builds a new NavigationPage for that id, swaps it
 * in as Detail and then hides the menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Holds the page built for each menu id; after any navigation it has at most one entry.
        /// </summary>
        Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();
        public MainPage()
        {
            InitializeComponent();
            MasterBehavior = MasterBehavior.SplitOnPortrait;
            // Records the XAML-defined detail as the Feed page; the first NavigateFromMenu call
            // clears this entry.
            MenuPages.Add((int)MenuPageItems.Feed, (NavigationPage)Detail);
        }
        public async Task NavigateFromMenu(int id)
        {
            // Since the map is emptied first, the ContainsKey check always passes and every call
            // builds a new page.
            MenuPages.Clear();
            if (!MenuPages.ContainsKey(id))
            {
                switch (id)
                {
                    // Browse and Feed both build a TransactionsPage.
                    case (int)MenuPageItems.Browse:
                        MenuPages.Add(id, new NavigationPage(new TransactionsPage()));
                        break;
                    case (int)MenuPageItems.Customers:
                        MenuPages.Add(id, new NavigationPage(new CustomersPage()));
                        break;
                    case (int)MenuPageItems.BagHeader:
                        MenuPages.Add(id, new NavigationPage(new BHItemsPage()));
                        break;
                    case (int)MenuPageItems.Feed:
                        MenuPages.Add(id, new NavigationPage(new TransactionsPage()));
                        break;
                    case (int)MenuPageItems.Settings:
                        MenuPages.Add(id, new NavigationPage(new SettingsView()));
                        break;
                    case (int)MenuPageItems.Sync:
                        MenuPages.Add(id, new NavigationPage(new Sync()));
                        break;
                    case (int)MenuPageItems.Reports:
                        MenuPages.Add(id, new NavigationPage(new ReportsLandingPage()));
                        break;
                }
            }
            try
            {
                // An id with no case above has no entry, so this lookup throws
                // KeyNotFoundException; the empty catch swallows it and the menu stays open.
                NavigationPage newDetailPage = MenuPages[id];
                if (newDetailPage != null && Detail != newDetailPage)
                {
                    Detail = newDetailPage;
                    // On Android only, waits 100 ms after the swap before hiding the menu.
                    if (Device.RuntimePlatform == "Android")
                        await Task.Delay(100);
                }
                IsPresented = false;
            }
            catch (Exception)
            {
            }
        }
    }
}
