/*
 * Supplies the configuration menu. Each load replaces Items with seven fixed entries, Id "1" to
 * "7", each with a title, a subtitle and an icon file name, then appends whatever DataStore
 * returns. IsBusy keeps loads from overlapping.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using SDF3Konfigurator.Models;
using SDF3Konfigurator.Views;
using SDF3Konfigurator.Services;

namespace SDF3Konfigurator.ViewModels
{
    public class SimpleConfigViewModel : BaseViewModel
    {
        public System.Collections.ObjectModel.ObservableCollection<Item> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        public SimpleConfigViewModel()
        {
            Title = "Konfiguracja";
            Items = new System.Collections.ObjectModel.ObservableCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// Returns at once while a load runs; the flag is reset in finally so an error does not
        /// block later loads.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Clearing first keeps a reload from adding the fixed entries a second time.
                Items.Clear();

                // The order of the Add calls sets the menu order; icon names do not follow the
                // Ids, for example Id 7 uses ico_08.png.
                Item i1 = new Item{
                    Id = "1",
                    Text = "Konfiguracja komunikacji",
                    Description = "Ogólna konfiguracja",
                    ImageName = "ico_03.png"
                };
                Items.Add(i1);

                Item i2 = new Item
                {
                    Id = "2",
                    Text = "Konfiguracja sieci ETH",
                    Description = "Sieć przewodowa",
                    ImageName = "ico_06.png"
                };
                Items.Add(i2);

                Item i3 = new Item
                {
                    Id = "3",
                    Text = "Konfiguracja sieci WLAN",
                    Description = "Sieć bezprzewodowa",
                    ImageName = "ico_07.png"
                };
                Items.Add(i3);

                Item i4 = new Item
                {
                    Id = "4",
                    Text = "Konfiguracja Modemu",
                    Description = "Sieć 3G/LTE",
                    ImageName = "ico_09.png"
                };
                Items.Add(i4);

                Item i5 = new Item
                {
                    Id = "5",
                    Text = "Konfiguracja wrzutników monet",
                    Description = "Impulsowe/MDB/CCTalk",
                    ImageName = "ico_10.png"
                };
                Items.Add(i5);

                Item i6 = new Item
                {
                    Id = "6",
                    Text = "Opcje fiskalne",
                    Description = "Nazwa towaru/tryb serwisowy",
                    ImageName = "ico_11.png"
                };
                Items.Add(i6);

                Item i7 = new Item
                 {
                     Id = "7",
                     Text = "Logi wrzutnika",
                     Description = "Interaktywna konfiguracja",
                     ImageName = "ico_08.png"
                 };
                 Items.Add(i7);
            
                // The fixed entries are added before this call, so if GetItemsAsync throws, the
                // exception is caught and the seven entries stay in the list.
                var items = await DataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
