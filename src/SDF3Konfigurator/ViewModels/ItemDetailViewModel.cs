/*
 * Wraps one Item for a detail page; the title is the item's Text, or null when no item is given.
 */
using SDF3Konfigurator.Models;

namespace SDF3Konfigurator.ViewModels
{
    public class ItemDetailViewModel : BaseViewModel
    {
        public Item Item { get; set; }
        public ItemDetailViewModel(Item item = null)
        {
            Title = item?.Text;
            Item = item;
        }
    }
}
