/*
 * Shows the about page with a banner image fetched from the update server into the temp folder,
 * and turns the Android back button into a double-press exit: a first press shows a toast, and a
 * second press within 3 seconds kills the process.
 */
using System;
using SDF3Konfigurator.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Toast;


namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Time of the last back press in milliseconds; it starts at 0, so the first press always
        /// falls outside the 3-second window.
        /// </summary>
        long lastPress = 0;

        ///
        /// Pobiera banner z serwera aktualizacji i wyświetla go na górze okna
        ///

        public async void getBanner()
        {
            // Exceptions from the download are swallowed, leaving the banner source unchanged.
            try
            {
                string downloadFolder = System.IO.Path.GetTempPath();
                string url = ApiClient.storageUrl;
                string versionFile = "banner_sdf3.png";

                webdata.downloadFromWeb(url, versionFile, downloadFolder);

                if (!System.IO.Directory.Exists(downloadFolder))
                {
                    System.IO.Directory.CreateDirectory(downloadFolder);
                }

                if (webdata.downloadFromWeb(url, versionFile, downloadFolder))
                {
                    bannerImg.Source = Xamarin.Forms.ImageSource.FromStream(() =>
                    {
                        // The file is read from disk each time the image asks for a stream.
                        return new System.IO.MemoryStream(System.IO.File.ReadAllBytes(downloadFolder + versionFile));
                    });
                }
            }
            catch (Exception e)
            {

            }
        }

        ///
        /// Obsługa przycisku wstecz w systemie Android
        /// po dwóch szybkich kliknięciach program się zamknie
        ///

        protected override bool OnBackButtonPressed()
        {
            // DateTime ticks are 100-nanosecond units, so dividing by TicksPerMillisecond gives
            // milliseconds.
            long t = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

            // For example, with lastPress = 1,000,000 and t = 1,002,000 the gap is 2000, so the
            // app closes; with t = 1,004,000 it only shows the toast again.
            if (t - lastPress > 3000)
            {
                CrossToastPopUp.Current.ShowToastMessage("Wciśnij jeszcze raz by zamknąć aplikację");
                lastPress = t;
            }
            else
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                base.OnBackButtonPressed();
                return false;
            }

            // Returning true marks the press as handled, so the page stays open.
            return true;
        }


        public AboutPage()
        {
            // This must run before getBanner, because it creates bannerImg.
            InitializeComponent();
        }
    }
}
