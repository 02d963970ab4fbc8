/*
 * Shows a live log of packets received over Bluetooth and lets the user switch the device's
 * logging mode on and off. While the page is visible it handles Globals.packetRecived and runs a
 * one-second timer that calls Globals.TryReadBt. Each received packet is split into command, time
 * and data fields, appended to the bound list, and counted in a label. The timer stops when a read
 * throws, which also adds an ERROR row and resets the toggle caption, or when the page disappears.
 * Toggling logging connects first if needed, then sends a MessagingCenter message from this page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Toast;
using System.Collections.ObjectModel;
using SDF3Konfigurator.Models;
using SDF3Konfigurator.ViewModels;
using System.Threading.Tasks;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogPage : ContentPage
    {
        /// <summary>
        /// Cast with as, so it yields null rather than throwing when the main page is of another
        /// type.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        /// <summary>
        /// Created once per page instance; its Subscribe and Unsubscribe calls are paired with
        /// OnAppearing and OnDisappearing, and its Title shows the active profile name.
        /// </summary>
        ConfigViewModel cfgViewModel;

        /// <summary>
        /// Backing list for the rows; it lives as long as the page instance, so rows from earlier
        /// visits stay listed when the page reappears.
        /// </summary>
        ObservableCollection<LogItem> vstlogList;
        public ObservableCollection<LogItem> vstLogList => vstlogList;

        /// <summary>
        /// Counts only packets parsed by Globals_packetRecived; ERROR rows added by the timer are
        /// not counted, so it can be lower than the list's Count.
        /// </summary>
        int logCountInt;
        /// <summary>
        /// Return value of the timer callback: while true the one-second timer keeps rescheduling,
        /// and once false the timer ends after its next tick.
        /// </summary>
        bool logging = true;
        bool cancelTimer;

        /// <summary>
        /// Used both as a button caption and as the test in EnterOrExitLogMode_Run, so the caption
        /// itself records which direction the next click requests.
        /// </summary>
        const string EnableLogMode = "Uruchom tryb diagnostyczny";


        public LogPage()
        {
            InitializeComponent();

            cfgViewModel = new ConfigViewModel();
            vstlogList = new ObservableCollection<LogItem>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Globals.profile != null)
            {
                cfgViewModel.Title = "Log: " + Globals.profile.name;
            }

            Globals.ClearPacketRecived();
            // Detached in OnDisappearing, so a hidden page stops adding rows.
            Globals.packetRecived += Globals_packetRecived;


            logList.ItemsSource = vstLogList;
            logCount.Text =  Convert.ToString(logCountInt);

            cfgViewModel.Subscribe();

            // Reset because OnDisappearing or a failed read left it false; without this the new
            // timer would stop after its first tick.
            logging = true;

            // Device.StartTimer runs the callback on the UI thread every second until it returns
            // false; each appearance starts a new timer.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                try
                {
                    Globals.TryReadBt();
                }
                catch (Exception)
                {
                    logging = false;
                    enterOrExitLogMode.Text = EnableLogMode;
                    var log = new LogItem();
                    log.cmd = "ERROR";
                    log.dateTime = DateTime.Now.ToString();
                    log.data = "Brak połączenia";
                    vstlogList.Add(log);
                }
                return logging; // True = Repeat again, False = Stop the timer
            });
        }

        bool Globals_packetRecived(byte[] data)
        {
            // Fields are separated by the 0x1C character, so a payload "A", 0x1C, "12:00", 0x1C,
            // "ok" gives cmd "A", dateTime "12:00" and data "ok"; fields after the third are
            // ignored.
            var logsSplited  = System.Text.Encoding.Default.GetString(data).Split((char)0x1C);

            var log = new LogItem();
            log.cmd = logsSplited[0];
            log.dateTime = logsSplited[1];
            log.data = logsSplited[2];
            vstlogList.Add(log);
            logCountInt++;
            logCount.Text = Convert.ToString(logCountInt);

            // Posted to the main thread and aimed at the last row so the newest entry stays
            // visible; the Count check keeps the index valid.
            Device.BeginInvokeOnMainThread(() => {
                if (vstLogList.Count > 0)
                {
                    logList.ScrollTo(vstLogList[vstLogList.Count -1], ScrollToPosition.End, true);
                }
            });

            return true;
        }

        protected override void OnDisappearing()
        {
            Globals.packetRecived -= Globals_packetRecived;
            cfgViewModel.Unsubscribe();
            base.OnDisappearing();
            // Makes the running timer return false on its next tick, so reading stops while the
            // page is hidden.
            logging = false;
        }

        /// <summary>
        /// Connects to the selected paired device in up to three attempts, each labelled in the
        /// progress dialog and separated by a one-second pause. An exception from Connect counts as
        /// a failed attempt. Success navigates to the profile page; failure shows a toast and
        /// clears the list selection.
        /// </summary>
        async void PairedBtList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem raises this event again with null, which this return ignores.
            if (e.SelectedItem == null)
            {
                return;
            }

            if (Globals.currentBt != null)
            {
                Globals.currentBt = null;
            }

            var pairedBt = e.SelectedItem as PairedBtItem;

            cancelTimer = true;
            Globals.currentBt = pairedBt;
            var connected = false;
            try
            {
                Globals.progressDlg.ShowDlg();
                Globals.progressDlg.SetProgressData(0, "Łączenie...");
                // Connect runs on a thread-pool task; connected is set inside the lambda and read
                // after the await.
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
                Device.BeginInvokeOnMainThread(() =>
                {
                    logList.SelectedItem = null;
                });
                return;
            }

            Globals.progressDlg.HideDlg();

            await RootPage.NavigateFromCode((int)EMenuItems.PROFILE);

        }

        void ScanButton_Clicked(object sender, EventArgs e)
        {
        }


        long lastPress;
        /// <summary>
        /// Double press to exit: a press more than 3000 ms after the last recorded one shows a
        /// toast and records its time, and a press within that window kills the process. For
        /// example, presses at t and t+2000 ms exit, but presses at t and t+4000 ms only show the
        /// toast twice. Returning true marks the press as handled, so the page stays.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Milliseconds since year 1 UTC; lastPress starts at 0, so the first press always
            // takes the toast branch.
            var currentTime = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

            if (currentTime - lastPress > 3000)
            {
                CrossToastPopUp.Current.ShowToastMessage("Wciśnij jeszcze raz by zamknąć aplikację");
                lastPress = currentTime;
            }
            else
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                base.OnBackButtonPressed();
                return false;
            }

            return true;
        }

        void ShowPairingCfg_Clicked(object sender, EventArgs e)
        {
            Globals.bluetooth.ShowSystemConfig();
        }

        void LogList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }


        /// <summary>
        /// When connected, sends the enable or disable message under the progress dialog; after
        /// disabling it waits one second and reads once more. When not connected it only tries to
        /// reconnect to Globals.currentBt and sends nothing. The dialog is hidden on every path.
        /// </summary>
        async Task EnableOrDisableLogMode(bool enable)
        {
            if (Globals.bluetooth.isConnected())
            {
                try
                {
                    Globals.progressDlg.ShowDlg();
                    Globals.progressDlg.SetProgressData(0, "Uruchamianie logowania urządzenia. Proszę czekać...");
                    if (enable)
                    {
                        MessagingCenter.Send(this, "SendEnableLogPacket");
                    }
                    else
                    {
                        MessagingCenter.Send(this, "SendDisableLogPacket");
                        await Task.Delay(1000);
                        Globals.TryReadBt();
                    }
                }
                catch
                {
                    CrossToastPopUp.Current.ShowToastMessage("Błąd wysyłania komendy");
                }
            }
            else
            {
                try
                {
                    await Globals.bluetooth.Connect(Globals.currentBt);
                }
                catch
                {
                    CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.");
                }
            }

            Globals.progressDlg.HideDlg();
        }

        async void EnterOrExitLogMode_Run(Button button)
        {
            // The caption comparison picks the direction; the new caption is set after the awaited
            // call returns, even if that call showed an error toast.
            if(button.Text == EnableLogMode)
            {
                await EnableOrDisableLogMode(true);
                button.Text = "Zamknij tryb logowania";
            }else{
                await EnableOrDisableLogMode(false);
                button.Text = EnableLogMode;
            }
        }

        async void EnterOrExitLogMode_Clicked(object sender, EventArgs e)
        {
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Łączenie...");

            if (Globals.bluetooth.isConnected())
            {
                // EnterOrExitLogMode_Run is async void and not awaited, so the dialog is hidden
                // here as soon as it yields; EnableOrDisableLogMode then shows and hides the
                // dialog itself.
                EnterOrExitLogMode_Run((Button)sender);
                Globals.progressDlg.HideDlg();
            }
            else
            {
                try
                {
                    // Connect's result chooses between running the toggle and the failure toast; a
                    // thrown exception leads to the same toast.
                    if(await Globals.bluetooth.Connect(Globals.currentBt))
                    {
                        EnterOrExitLogMode_Run((Button)sender);
                        Globals.progressDlg.HideDlg();
                    }else
                    {
                        Globals.progressDlg.HideDlg();
                        CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.");
                    }
                }
                catch
                {
                    Globals.progressDlg.HideDlg();
                    CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.");
                }
            }
        }
    }
}
