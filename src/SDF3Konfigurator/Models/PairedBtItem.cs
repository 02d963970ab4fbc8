/*
 * A paired Bluetooth device as offered for connecting: its name and MAC address.
 */
namespace SDF3Konfigurator.Models
{
    public class PairedBtItem
    {
        public string name { get; set; }
        public string mac { get; set; }
    }
}
