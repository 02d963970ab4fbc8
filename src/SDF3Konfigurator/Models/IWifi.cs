/*
 * Platform Wi-Fi access: checks or enables location services and lists the available networks as
 * strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SDF3Konfigurator.Models
{
    public interface IWifi
    {
        Task<bool> CheckLocationServiceStatus();
        Task<bool> EnableLocation();
        Task<IEnumerable<string>> GetAvalibleNetworksAsync();
    }
}
