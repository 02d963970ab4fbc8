/*
 * Page that lists Bluetooth devices and connects to the one the user picks, sharing state with the
 * rest of the app through Globals (bluetooth, currentBt, progressDlg). While the page is visible,
 * a one-second timer keeps re-running the device scan. Choosing a device stops that timer, drops
 * any current connection, and tries to connect up to three times behind a progress dialog. On
 * success the main page navigates to the profile section; on failure a toast is shown and the
 * selection is cleared.
 */
using SDF3Konfigurator.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Toast;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceConfigPage : ContentPage
    {
        /// <summary>
        /// Set when the page disappears or a connection starts; the refresh timer checks it on its
        /// next tick and then stops.
        /// </summary>
        bool cancelTimer = false;

        /// <summary>
        /// Starts at 0, so the first back press is always far more than 3000 ms after it.
        /// </summary>
        long lastPress;//tickcount

        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }

        private void ScanButton_Clicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A second press within 3000 ms ends the process; for example, presses at 10000 and 12000
        /// ms differ by 2000, so the second one kills the app.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            long currentPress = (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond);
            if (currentPress - lastPress > 3000)
            {
                CrossToastPopUp.Current.ShowToastMessage("Wciśnij jeszcze raz by zamknąć aplikację");
                lastPress = currentPress;
            }
            else
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                base.OnBackButtonPressed();
                return false;
            }
            return true;
        }

        private void ShowPairingCfg_Clicked(object sender, EventArgs e)
        {
            Globals.bluetooth.ShowSystemConfig();
        }

        public DeviceConfigPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            cancelTimer = false;
            // ItemsSource is bound only here; the timer below re-runs the scan but discards what
            // it returns.
            pairedBtList.ItemsSource = Globals.bluetooth.GetScannedDevices();
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (cancelTimer)
                {
                    return false;
                }
                Task.Run(async () => 
                {
                    Globals.bluetooth.GetScannedDevices();
                });
                return true;
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            cancelTimer = true;
            base.OnDisappearing();
        }

        private async void PairedBtList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }
            // Any earlier device is disconnected first, so only one connection is open at a time.
            if (Globals.currentBt != null)
            {
                Globals.bluetooth.Disconnect();
                Globals.currentBt = null;
            }
            PairedBtItem pairedBt = e.SelectedItem as PairedBtItem;

            // Stops the refresh scan while connecting; it restarts only when OnAppearing runs
            // again.
            cancelTimer = true;
            Globals.currentBt = pairedBt;

            bool connected = false;
            // Exceptions from Connect are swallowed, so a throw counts the same as a false result
            // and falls through to the next attempt.
            try
            {
                Globals.progressDlg.ShowDlg();
                Globals.progressDlg.SetProgressData(0, "Łączenie...");
                await Task.Run(async () => 
                {
                    connected = await Globals.bluetooth.Connect(pairedBt);
                });
            }
            catch
            {

            }

            if (!connected)
            {
                await Task.Delay(1000);
                Globals.progressDlg.HideDlg();
                try
                {
                    Globals.progressDlg.ShowDlg();
                    Globals.progressDlg.SetProgressData(0, "Łączenie...[2]");
                    await Task.Run(async () =>
                    {
                        connected = await Globals.bluetooth.Connect(pairedBt);
                    });
                }
                catch
                {

                }
            }

            if (!connected)
            {
                // Waits one second between attempts and hides the dialog before reopening it with
                // the attempt number.
                await Task.Delay(1000);
                Globals.progressDlg.HideDlg();
                try
                {
                    Globals.progressDlg.ShowDlg();
                    Globals.progressDlg.SetProgressData(0, "Łączenie...[3]");
                    await Task.Run(async () =>
                    {
                        connected = await Globals.bluetooth.Connect(pairedBt);
                    });
                }
                catch
                {

                }
            }

            if (!connected)
            {
                Globals.progressDlg.HideDlg();
                CrossToastPopUp.Current.ShowToastMessage("Problem z połączeniem");
                // Clearing the selection lets the same device be picked again; the null selection
                // this raises is ignored by the check at the top.
                Device.BeginInvokeOnMainThread(() =>
                {
                    pairedBtList.SelectedItem = null;
                });
                return;
            }
            Globals.progressDlg.HideDlg();

            await RootPage.NavigateFromCode((int)EMenuItems.PROFILE);
        }
    }
}
