/*
 * Fetches profiles from the web API for a tag the user types, sorts them by name and lists them,
 * while two flags drive a progress indicator and a status label. The constructor starts
 * GetProfiles without awaiting it, so the page opens showing the downloading label while the tag
 * prompt is up. AddProfile and GetProfile store and read Profile rows through
 * Globals.dbConnection.
 */
using Acr.UserDialogs;
using SDF3Konfigurator.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace SDF3Konfigurator.ViewModels
{
    public class ImportProfileViewModel : BaseViewModel
    {

        ObservableCollection<Profile> _Items;
        public ObservableCollection<Profile> Items
        {
            get { return _Items; }
            set{ _Items = value; OnPropertyChanged("Items"); }
        }

        bool _DownloadLabelVisible;
        public bool DownloadLabelVisible
        {
            get { return _DownloadLabelVisible; }
            set { _DownloadLabelVisible = value; OnPropertyChanged("DownloadLabelVisible"); }
        }

        bool _IndicatorVisible;
        public bool IndicatorVisible
        {
            get { return _IndicatorVisible; }
            set { _IndicatorVisible = value; OnPropertyChanged("IndicatorVisible"); }
        }
        string _DownloadedLabelText;
        public string DownloadedLabelText
        {
            get { return _DownloadedLabelText; }
            set { _DownloadedLabelText = value; OnPropertyChanged("DownloadedLabelText"); }
        }

        public ImportProfileViewModel()
        {
            Title = "Profile do zaimportowania";

            DownloadedLabelText = "Pobieranie profili...czekaj";
            DownloadLabelVisible = true;
            IndicatorVisible = true;
            GetProfiles();
        }

        async System.Threading.Tasks.Task GetProfiles()
        {
            // Cancel falls back to the tag "podstawowy"; Ok passes the entered text as it is, even
            // when it is empty.
            var promptConfig = await UserDialogs.Instance.PromptAsync("Pobierz listę profili według tagu:", "Tag", "Ok", "Anuluj");

            if (promptConfig.Ok)
            {
                Items = await Globals.api.GetProfilesAsync(promptConfig.Text);
            }
            else
            {
                Items = await Globals.api.GetProfilesAsync("podstawowy");
            }

            // An empty result keeps the label visible and switches it to the failure text; the
            // indicator is hidden in either case.
            if (Items.Count == 0)
            {
                DownloadedLabelText = "Nie udało się pobrać profili. Sprawdź swoje połączenie z internetem lub poprawność tag-u i spróbuj ponownie.";
            }
            else
            {
                //Order by name
                Items = new ObservableCollection<Profile>(Items.OrderBy(i => i.name));

                DownloadLabelVisible = false;
            }

            IndicatorVisible = false;
        }

        public async System.Threading.Tasks.Task AddProfile(Profile item)
        {
            await Globals.dbConnection.InsertAsync(item);
        }

        public async Task<Profile> GetProfile(int profile_id)
        {
            return await Globals.dbConnection.GetAsync<Profile>(profile_id);
        }
    }
}
