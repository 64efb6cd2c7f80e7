/*
 * Builds the side menu's fixed list of entries, shows it in ListViewMenu and keeps one entry
 * visually highlighted. Selecting an entry passes its MenuItemType, cast to int, to the root
 * MainPage for navigation. Tapping an entry moves the highlight colours from the previously
 * highlighted entry to the tapped one. Each time the page appears, the header label is filled from
 * the first row of the repository's control data.
 */
using MobileAppExercise.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class MenuPage : ContentPage
    {
        List<HomeMenuItem> menuItems;
        /// <summary>
        /// Holds a single entry, the currently highlighted item, so a tap can reset its colours
        /// before the tapped item takes its place.
        /// </summary>
        List<HomeMenuItem> highlightedItems;

        MainPage RootPage => Application.Current.MainPage as MainPage;
        public MenuPage()
        {
            InitializeComponent();

            highlightedItems = new List<HomeMenuItem>();

            menuItems = new List<HomeMenuItem>
            {
                new HomeMenuItem {Id = MenuItemType.Orders, Title = "Transactions", Icon="\ue700" },
                new HomeMenuItem {Id = MenuItemType.Inventory, Title = "Inventory", Icon="\ue70b" },
                new HomeMenuItem {Id = MenuItemType.Reports, Title = "Reports", Icon="\ue702" },
                new HomeMenuItem {Id = MenuItemType.Settlement, Title = "Settlement", Icon="\ue703" },
                new HomeMenuItem {Id = MenuItemType.Customers, Title = "Customers", Icon="\ue704" },
                new HomeMenuItem {Id = MenuItemType.Items, Title = "Items", Icon="\ue705"},
                new HomeMenuItem {Id = MenuItemType.Settings, Title = "Settings", Icon="\ue706" },
                new HomeMenuItem {Id = MenuItemType.Sync, Title = "Sync", Icon="\ue707"}
            };

            // Gives every entry the dark default text colour before the first entry is set apart
            // as highlighted.
            for(int i = 0; i < menuItems.Count; i++)
            {
                menuItems[i].SelectedTextColor = Color.FromHex("#202124");
            }
            menuItems[0].SelectedBackgroundColor = Color.FromHex("#623e98");
            menuItems[0].SelectedTextColor = Color.White;

            highlightedItems.Add(menuItems[0]);

            ListViewMenu.ItemsSource = menuItems;

            ListViewMenu.SelectedItem = menuItems[0];
            ListViewMenu.ItemSelected += async (sender, e) =>
            {
                // Selection can be cleared to null, leaving no item to navigate to.
                if (e.SelectedItem == null)
                    return;

                var id = (int)((HomeMenuItem)e.SelectedItem).Id;
                await RootPage.NavigateFromMenu(id);
            };
        }

        protected override async void OnAppearing()
        {
            List<Models.Control> controlData = await App.ItemRepo.GetControlData();

            // With no control rows the header keeps its existing text.
            if(controlData.Count > 0)
            {
                lblHeader.Text = controlData[0].Name;
            }
        }
        
        private void ListViewMenu_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            menuItems[e.ItemIndex].SelectedBackgroundColor = Color.FromHex("#623e98");
            menuItems[e.ItemIndex].SelectedTextColor = Color.White;

            // Runs after the tapped item is coloured: it resets the old entry, then records the
            // tapped item as highlighted.
            highlightedItems[0].SelectedBackgroundColor = Color.Transparent;
            highlightedItems[0].SelectedTextColor = Color.FromHex("#202124");
            highlightedItems[0] = menuItems[e.ItemIndex];
        }
    }
}
