// Stands for the phone's Wi-Fi and location service (Droid's Wifi): the networks in reach come from the host's
// options and are listed as Droid lists its scan results; the location service is off until EnableLocation, which
// stands for the user switching it on in the settings screen that Droid opens.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SDF3Konfigurator.Models;

namespace SDF3Konfigurator.Host
{
    public class Wifi : IWifi
    {
        readonly IReadOnlyList<(string Ssid, int MHz)> networks;
        readonly TextWriter output;
        bool location;

        public Wifi(IReadOnlyList<(string Ssid, int MHz)> networks, TextWriter output)
        {
            this.networks = networks; this.output = output;
        }

        public Task<bool> CheckLocationServiceStatus() => Task.FromResult(location);

        public Task<bool> EnableLocation()
        {
            output.WriteLine("Wi-Fi: otwarto ustawienia lokalizacji; usługa lokalizacji włączona");
            location = true;
            return Task.FromResult(true);
        }

        public Task<IEnumerable<string>> GetAvalibleNetworksAsync() =>
            Task.FromResult(networks.Where(n => n.Ssid != "")
                .Select(n => n.Ssid + (n.MHz / 1000 == 2 ? "\t\t- 2,4GHz" : "\t\t- 5GHz")).ToList().AsEnumerable());
    }
}
