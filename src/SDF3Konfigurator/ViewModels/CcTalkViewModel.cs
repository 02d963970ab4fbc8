/*
 * Holds the title and option lists for the ccTalk settings page and wires its commands: save goes
 * through Save, and back closes the current modal page.
 */
using SDF3Konfigurator.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SDF3Konfigurator.ViewModels
{
    public partial class CcTalkViewModel:ConfigViewModel
    {
        public Command SaveCommand { get; set; }

        public Command GoBackCommand { get; set; }

        public string CcTalkTitle { get; set; }

        public List<string> PinList { get; set; }

        public List<string> DeviceList { get; set; }

        public CcTalkViewModel()
        {
            CcTalkTitle = "Ustawienia CcTalk";
            SaveCommand = new Command(async () => await Save());
            GoBackCommand = new Command(async () => await GoBack());
            // Sixteen pin choices, PIN 0 through PIN 15, in ascending order.
            PinList = new List<string>() { "PIN 0", "PIN 1", "PIN 2", "PIN 3", "PIN 4", "PIN 5", "PIN 6", "PIN 7", "PIN 8", "PIN 9", "PIN 10", "PIN 11", "PIN 12", "PIN 13", "PIN 14", "PIN 15" };
            DeviceList = new List<string>() { "ccTalk 0", "ccTalk 1", "ccTalk 2" };
        }

        /// <summary>
        /// Returns the pop task so the command's lambda can await it.
        /// </summary>
        private Task GoBack()
        {
            return App.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
