/*
 * Builds the side menu's fixed entries, shows them in ListViewMenu with the first preselected, and
 * passes each picked entry's id to the main page for navigation.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SDF3Konfigurator.Models;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        List<HomeMenuItem> menuItems;
        MainPage RootPage => Application.Current.MainPage as MainPage;

        public MenuPage()
        {
            InitializeComponent();


            menuItems = new List<HomeMenuItem>
            {
                new HomeMenuItem {Id = MenuItemType.DeviceConfig, Title="Urządzenia Bluetooth", ImageName="ico_01.png" },
                new HomeMenuItem {Id = MenuItemType.ProfilesPage, Title="Profile ustawień", ImageName ="ico_02.png" },
                new HomeMenuItem {Id = MenuItemType.SimpleConfigPage, Title="Uproszczona konfiguracja",ImageName="ico_04.png" },
                new HomeMenuItem {Id = MenuItemType.About, Title="O Programie", ImageName="ico_05.png" }
            };

            ListViewMenu.ItemsSource = menuItems;
            // Set before the handler is attached, so this first selection does not navigate.
            ListViewMenu.SelectedItem = menuItems[0];
            ListViewMenu.ItemSelected += async (sender, e) =>
            {
                // A cleared selection arrives as null and is ignored.
                if (e.SelectedItem == null)
                    return;

                var id = (int)((HomeMenuItem)e.SelectedItem).Id;
                await RootPage.NavigateFromMenu(id);
            };

        }
        public void SelectMenuItem(int id)
        {
            // id is a position in menuItems, so an out-of-range value throws; a changed selection
            // also fires the handler above and navigates.
            ListViewMenu.SelectedItem = menuItems[id];
        }
    }
}
