/*
 * Backs the WLAN settings page and adds a network search to the save and back commands. The search
 * asks the platform IWifi service for nearby networks and lets the user pick one in an action
 * sheet on ContentPageHelper.WlanPage. The chosen name, with its band suffix removed, goes into
 * SSIDText, which raises a change notice for the bound view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using System.Threading.Tasks;
using SDF3Konfigurator.Models;
using SDF3Konfigurator.Views;
using SDF3Konfigurator.Services;
using SDF3Konfigurator.Utilities;
using Plugin.Toast;

namespace SDF3Konfigurator.ViewModels
{
    public partial class WlanConfigViewModel : ConfigViewModel
    {
        private bool _IsSearching;
        private string _SSIDText;
        public Command SaveCommand { get; set; }
        public Command GoBackCommand { get; set; }
        public Command SearchNetworksCommand { get; set; }

        /// <summary>
        /// Both setters raise PropertyChanged only when the value really changes, so repeating an
        /// assignment does not refresh bindings.
        /// </summary>
        public bool IsSearching
        {
            get { return _IsSearching; }
            set
            {
                if (_IsSearching != value)
                {
                    _IsSearching = value;
                    OnPropertyChanged("IsSearching");
                }
            }
        }

        public string SSIDText
        {
            get { return _SSIDText; }
            set
            {
                if (_SSIDText != value)
                {
                    _SSIDText = value;
                    OnPropertyChanged("SSIDText");
                }
            }
        }
        public string WlanTitle { get; set; }

        public WlanConfigViewModel()
        {
            WlanTitle = "Ustawienia WLAN";
            IsSearching = false;

            SaveCommand = new Command(async () => await Save());
            GoBackCommand = new Command(async () => await GoBack());
            SearchNetworksCommand = new Command(async () => await GetNetworksSSID());
        }

        Task GoBack()
        {
            return Application.Current.MainPage.Navigation.PopModalAsync();
        }

        async Task GetNetworksSSID()
        {
            // Scanning needs the location service. If it is off, the user is asked to turn it on
            // and no scan runs in this call, so the user must start the search again.
            if (!await DependencyService.Get<IWifi>().CheckLocationServiceStatus())
            {
                var ret = await ContentPageHelper.WlanPage.DisplayAlert("Uruchomić?", "Aby uzyskać listę pobliskich sieci wymagana jest uruchumiona usługa lokalizacji", "Tak", "Nie");
                if (ret)
                {
                    await DependencyService.Get<IWifi>().EnableLocation();
                }
            }
            else
            {
                List<string> ssids = new List<string>();

                // IsSearching is true only while the scan is awaited, so the view can show that a
                // search is in progress.
                IsSearching = true;

                var networks = await DependencyService.Get<IWifi>().GetAvalibleNetworksAsync();

                IsSearching = false;

                foreach (var str in networks)
                    ssids.Add(str);

                if (ssids.Count == 0)
                {
                    CrossToastPopUp.Current.ShowToastMessage("Nie znaleziono żadnych sieci", Plugin.Toast.Abstractions.ToastLength.Short);

                }
                else
                {
                    string ret = await ContentPageHelper.WlanPage.DisplayActionSheet("Obsługiwane tylko sieci 2,4 GHz\n Wybierz sieć:", "", null, ssids.ToArray());

                    // A null or empty result means no network was picked, so SSIDText keeps its
                    // value.
                    if (ret != null && ret != "")
                    {
                        // Strips the band label attached to each entry, e.g. "Home\t\t- 2,4GHz"
                        // becomes "Home".
                        SSIDText = ret.Replace("\t\t- 2,4GHz", "").Replace("\t\t- 5GHz", "");
                    }
                }
            }
        }
    }
}
