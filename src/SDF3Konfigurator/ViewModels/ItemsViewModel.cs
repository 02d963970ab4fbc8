/*
 * Keeps a bindable list of Items that reloads from DataStore on command. It also takes items sent
 * from NewItemPage under the "AddItem" message, adding each to the list and then to DataStore.
 */
using SDF3Konfigurator.Models;
using SDF3Konfigurator.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SDF3Konfigurator.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        public ObservableCollection<Item> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        public ItemsViewModel()
        {
            Title = "Browse";
            Items = new ObservableCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            MessagingCenter.Subscribe<NewItemPage, Item>(this, "AddItem", async (obj, item) =>
            {
                Items.Add(item);
                await DataStore.AddItemAsync(item);
            });
        }

        async Task ExecuteLoadItemsCommand()
        {
            // The IsBusy guard drops a reload requested while another is running; finally always
            // clears it.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Clearing first means a failed load leaves the list empty or partly filled,
                // because the exception is caught without any message.
                Items.Clear();
                var items = await DataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
