/*
 * In-memory store of Item objects, registered with Xamarin.Forms' DependencyService so that view
 * models can get it through DependencyService.Get; its contents last only while the process runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SDF3Konfigurator.Models;

[assembly: Xamarin.Forms.Dependency(typeof(SDF3Konfigurator.Services.ItemDataStore))]
namespace SDF3Konfigurator.Services
{
    public class ItemDataStore : IDataStore<Item>
    {
        readonly List<Item> items = new List<Item>();

        public Task<bool> AddItemAsync(Item item)
        {
            items.Add(item);
            return Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(Item item)
        {
            // Matches on Id; a missing item gives false instead of being inserted.
            var oldItem = items.FirstOrDefault(i => i.Id == item.Id);
            if (oldItem == null)
                return false;
            // Replaces the item in place, so it keeps its position in the list.
            items[items.IndexOf(oldItem)] = item;
            return await Task.FromResult(true);
        }

        public Task<bool> DeleteItemAsync(string id)
        {
            // Removes every item with that id, because AddItemAsync does not reject duplicate ids.
            return Task.FromResult(items.RemoveAll(i => i.Id == id) > 0);
        }

        public Task<Item> GetItemAsync(string id)
        {
            return Task.FromResult(items.FirstOrDefault(i => i.Id == id));
        }

        public Task<IEnumerable<Item>> GetItemsAsync(bool forceRefresh = false)
        {
            // Returns a copy, so callers can enumerate it while the store changes.
            return Task.FromResult<IEnumerable<Item>>(items.ToList());
        }
    }
}
