/*
 * Backs the communication settings page with a title, save and back commands, and a fixed list of
 * network interfaces to choose from.
 */
using SDF3Konfigurator.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SDF3Konfigurator.ViewModels
{
    public partial class CommunicationConfigViewModel:ConfigViewModel
    {
        public Command SaveCommand { get; set; }

        public Command GoBackCommand { get; set; }

        public string CommTitle { get; set; }

        public List<InterfaceDetail> InterfaceList { get; set; }
        
        public CommunicationConfigViewModel()
        {
            CommTitle = "Ustawienia Komunikacji";

            SaveCommand = new Command(async () => await Save());
            GoBackCommand = new Command(async () => await GoBack());

            // Three entries in a fixed order, each pairing a Polish label with the interface name
            // it ends with: eth0, wlan0 and ppp0.
            InterfaceList = new List<InterfaceDetail>();

            InterfaceList.Add(new InterfaceDetail("Sieć przewodowa - eth0", "eth0"));
            InterfaceList.Add(new InterfaceDetail("Sieć bezprzewodowa - wlan0", "wlan0"));
            InterfaceList.Add(new InterfaceDetail("Modem wewnętrzny - ppp0", "ppp0"));
        }

        /// <summary>
        /// Closes the topmost modal page and returns that task for awaiting.
        /// </summary>
        private Task GoBack()
        {
            return App.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
