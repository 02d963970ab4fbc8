/*
 * A titled, observable list of config items, suited to grouped list display.
 */
using System.Collections.ObjectModel;

namespace SDF3Konfigurator.Models
{
    public class ConfigItemGroup : ObservableCollection<ConfigItem>
    {
        public string Title { get; set; }
    }
}
