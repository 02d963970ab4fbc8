/*
 * Backs the about page with four commands. One opens a fixed web folder. One fetches a banner
 * picture from ApiClient.storageUrl into the system temp folder and puts it into uploadImage. One
 * compares the installed version with the one published on the server and offers the new package.
 * The last opens a download of a second app package. The banner and update commands both call
 * update.getUpdateInfo with the storage URL, a file name and the temp folder before doing their
 * own work.
 */
using Plugin.Toast;
using SDF3Konfigurator.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace SDF3Konfigurator.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        /// <summary>
        /// Set from outside. GetBanner writes the downloaded picture into its Source, so it must be
        /// assigned before that command runs.
        /// </summary>
        public Image uploadImage { get; set; }

        public AboutViewModel()
        {
            Title = "O programie";
            OpenWebCommand = new Command(() => Device.OpenUri(new Uri("https://drive.google.com/drive/folders/FOLDER_ID")));
            GetBanner = new Command(async () => { 
            
                try
                {
                    // GetTempPath returns a path ending in a directory separator, which is why the
                    // banner's file path is later built by plain concatenation.
                    string downloadFolder = System.IO.Path.GetTempPath();
                    string url = ApiClient.storageUrl;
                    string versionFile = "banner_sdf3.png";

                    update.getUpdateInfo(url, versionFile, downloadFolder, 1);

                    if (!System.IO.Directory.Exists(downloadFolder))
                    {
                        System.IO.Directory.CreateDirectory(downloadFolder);
                    }

                    // download file
                    bool isReady = webdata.downloadFromWeb(url, versionFile, downloadFolder);

                    if (isReady == true)
                    {
                        // The factory reads the whole file again each time the image asks for a
                        // stream, handing back a fresh MemoryStream.
                        uploadImage.Source = ImageSource.FromStream(() => new MemoryStream(File.ReadAllBytes(downloadFolder + versionFile)));
                    }
                }
                catch (Exception ex)
                {

                }

            });

            CheckUpdate = new Command(async () =>
            {
                try
                {
                    string downloadFolder = System.IO.Path.GetTempPath();
                     
                    string url = ApiClient.storageUrl;
                    string versionFile = "update_sdf3.txt";

                    List<string> updateInfo = update.getUpdateInfo(url, versionFile, downloadFolder, 1);

                    var app = DependencyService.Get<IAppVersionProvider>();
                    String appVersion = app.AppVersion.Replace(".","");

                    CultureInfo culture = CultureInfo.InvariantCulture;
                    // Dots are stripped so versions compare as whole numbers: installed 1.2.3
                    // becomes 123 and server entry 1.3.0 becomes 130, and 130 > 123 brings up the
                    // download prompt.
                    decimal actualAppVersion = decimal.Parse(appVersion);
                    // The second entry of the update info holds the published version string.
                    decimal newAppVersion = decimal.Parse(updateInfo[1].Replace(".",""), culture);
   
                    if (newAppVersion > actualAppVersion)
                    {
                        bool answer = await Application.Current.MainPage.DisplayAlert("Sprawdzanie aktualizacji", "Wykryto nowszą wersję, pobrać?", "Tak", "Nie");
                        if (answer)
                        {
                            Device.OpenUri(new Uri(ApiClient.storageUrl + "SDF3Konfigurator.apk"));
                        }   
                    }
                    else {
                        CrossToastPopUp.Current.ShowToastMessage("Brak nowszych wersji do pobrania!");
                    }

                }
                catch(Exception ex)
                {
                    // Any failure while fetching, parsing or comparing ends here as a single
                    // toast.
                    CrossToastPopUp.Current.ShowToastMessage("Błąd sprawdzania aktualizacji");
                }

            });

            DownloadAppCommand = new Command(() =>
            {
                Device.OpenUri(new Uri(ApiClient.storageUrl + "ConnectionTest.apk"));
            });

        }

        public ICommand OpenWebCommand { get; }
        public ICommand CheckUpdate { get; }
        public ICommand GetBanner { get; }
        public ICommand DownloadAppCommand { get; }
    }
}
