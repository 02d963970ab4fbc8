/*
 * Lets the user read a device's configuration over Bluetooth into a list, send it back, and open
 * single entries. Read and Send each start a BackgroundWorker that posts a MessagingCenter message
 * and reports progress codes 1 (start), 99 (error) and 100 (done) to a handler that drives the
 * shared progress dialog. Incoming packets reach Globals_packetRecived, which updates the data
 * store, counts packets and stamps the time of the last one. ReadCfgFunc polls that timestamp to
 * decide when reading has finished. The Send and Read buttons are shown only while the Bluetooth
 * link is connected.
 */
using SDF3Konfigurator.Models;
using SDF3Konfigurator.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SDF3Konfigurator.Views
{
    /// <summary>
    /// A page to show the user their configuration.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigPage : ContentPage
    {

        /// <summary>
        /// Holds the view model that is bound to the page; its ConfigDataStore receives each parsed
        /// packet and gives the expected packet total.
        /// </summary>
        protected ConfigViewModel viewModel;

        /// <summary>
        /// Number of packets handled since ReadCfgFunc last set it to zero; it is compared with
        /// getCfgItemsCount to judge whether a read is complete.
        /// </summary>
        int readPacketCount = 0;
        /// <summary>
        /// Environment.TickCount value stamped when a read starts and on each received packet;
        /// ReadCfgFunc waits until it is at least 1000 ms old.
        /// </summary>
        long timeSinceLastPacket = 0;
        /// <summary>
        /// Millisecond time of the last back press that showed the exit toast; 0 until the first
        /// press.
        /// </summary>
        long lastPress = 0;

        private BackgroundWorker sendWorker;
        private BackgroundWorker readWorker;

        /// <summary>
        /// Create a new instance of the <see cref="ConfigPage"/> class.
        /// </summary>
        public ConfigPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new ConfigViewModel();
            // Subscribes the packet handler as soon as the page is built; OnAppearing clears and
            // subscribes it again, and OnDisappearing removes it.
            Globals.packetRecived += new ClassSDF3ConfProt.OnPacket(Globals_packetRecived);


            //Before connection is - hide buttons
            if (!Globals.bluetooth.isConnected())
            {
                sendCfg.IsVisible = false;
                readCfg.IsVisible = false;

                connectionIndicator.IsVisible = true;
                labelPendingConnection.IsVisible = true;
            }
            else
            {
                sendCfg.IsVisible = true;
                readCfg.IsVisible = true;

                connectionIndicator.IsVisible = false;
                labelPendingConnection.IsVisible = false;
            }

            Globals.bluetooth.DeviceConnected += Bluetooth_DeviceConnected;
            Globals.bluetooth.DeviceDisconnected += Bluetooth_DeviceDisconnected;

        }
        /// <summary>
        /// Hides only the Send and Read buttons; the connection indicator and pending label stay as
        /// they were.
        /// </summary>
        void Bluetooth_DeviceDisconnected(object sender, EventArgs e)
        {
            if (sendCfg.IsVisible  == true)
            {
                sendCfg.IsVisible = false;
                readCfg.IsVisible = false;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Calls Globals.ClearPacketRecived before this page attaches its handler again.
            Globals.ClearPacketRecived();

            Globals.packetRecived += new ClassSDF3ConfProt.OnPacket(Globals_packetRecived);

            viewModel.Subscribe();
            viewModel.LoadItemsCommand.Execute(null);

            BindingContext = viewModel;
            ConfigListView.ItemsSource = viewModel.Items;

        }
        protected override void OnDisappearing()
        {
            // A new delegate built from the same instance method compares equal to the one added,
            // so this removes the handler.
            Globals.packetRecived -= new ClassSDF3ConfProt.OnPacket(Globals_packetRecived);
            viewModel.Unsubscribe();
            base.OnDisappearing();
        }

        void Bluetooth_DeviceConnected(object sender, EventArgs e)
        {
            // Acts only when the buttons are hidden, so repeated connect events do not change
            // anything further.
            if (sendCfg.IsVisible  == false)
            {
                sendCfg.IsVisible = true;
                readCfg.IsVisible = true;

                connectionIndicator.IsVisible = false;
                labelPendingConnection.IsVisible = false;
            }
        }

        /// <summary>
        /// Splits the buffer on byte 0x1C and decodes each byte with code page 1250. For example,
        /// "a",0x1C,"b",0x1C,"NAME",0x1C,"VAL" gives four fields, so NAME becomes the item name and
        /// VAL its value1. Any other field count leaves the item empty and stores nothing, but the
        /// packet is still counted. Returns true.
        /// </summary>
        private bool Globals_packetRecived(byte[] data)
        {
            List<String> splittedPackets = new List<String>();
            StringBuilder str = new StringBuilder();
            // Refreshes the timestamp that ReadCfgFunc polls, so each packet holds the read loop
            // open for at least another second.
            timeSinceLastPacket = System.Environment.TickCount;

            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == 0x1C)
                {
                    splittedPackets.Add(str.ToString());
                    str = new StringBuilder();
                }
                else
                {
                    str.Append(Encoding.GetEncoding(1250).GetChars(data, i, 1));
                }
            }

            // Adds the text after the last separator. An empty buffer therefore yields one empty
            // field.
            splittedPackets.Add(str.ToString());

            ConfigItem dataitem = new ConfigItem();


            if (splittedPackets.Count == 4)
            {
                dataitem.name = splittedPackets[2];
                dataitem.value1 = splittedPackets[3];
                viewModel.ConfigDataStore.UpdateItemAsync(dataitem);
            }
            readPacketCount++;
            // Progress dialog and list updates run on the main thread, because this handler can be
            // called from another thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                System.Console.WriteLine("ReadPacketCount " + readPacketCount.ToString() + " " + dataitem.name);
                Globals.progressDlg.SetProgressData(readPacketCount, "Pobieranie " + dataitem.name);

                // When the count reaches the number of configuration items, the timestamp is
                // pushed 1000 ms into the past so the polling loop in ReadCfgFunc ends at its next
                // check.
                if (readPacketCount == viewModel.ConfigDataStore.getCfgItemsCount())
                {
                    timeSinceLastPacket = System.Environment.TickCount - 1000L;
                    viewModel.LoadItemsCommand.Execute(null);

                    Globals.progressDlg.HideDlg();
                }
            });
            return true;
        }


        async void ConfigListView_ItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as ConfigItem;

            if (item == null)
                return;

            // Opens the detail page for the tapped item. The selection is cleared afterwards so
            // the same row can be tapped again.
            await Navigation.PushAsync(new ConfigItemDetailPage(new ConfigItemDetailViewModel(item)));

            // Manually deselect item
            ConfigListView.SelectedItem = null;
        }

        /// <summary>
        /// Creates a new worker on each click. When the link is down, only an alert is shown.
        /// </summary>
        private void SendCfg_Clicked(object sender, EventArgs e)
        {
            if (Globals.bluetooth.isConnected())
            {
                sendWorker = new BackgroundWorker();
                sendWorker.WorkerReportsProgress = true;
                sendWorker.DoWork += new DoWorkEventHandler(Worker_DoWork);
                sendWorker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
                sendWorker.RunWorkerAsync();
            }
            else
            {
                DisplayAlert("Utracono połączenie", "Przejdź do urządzeń Bluetooth i połącz się ponownie.", "OK");
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Code 1 opens the dialog, 99 hides it and shows an error alert, and 100 hides it and
            // warns that the device will restart.
            if (e.ProgressPercentage == 1)
            {
                Globals.progressDlg.ShowDlg();
                Globals.progressDlg.SetProgressData(0, "Wysyłanie konfiguracji...");
            }
            if (e.ProgressPercentage == 99)
            {
                Globals.progressDlg.HideDlg();
                DisplayAlert("Błąd", "Błąd wysyłania konfiguracji.", "OK");
            }

            if (e.ProgressPercentage == 100)
            {
                Globals.progressDlg.HideDlg();
                DisplayAlert("Informacja", "Nastąpi restart urządzenia", "OK");
            }

        }

        protected void SendCfgFunc()
        {
            // Reports 1 before sending, then 100 if MessagingCenter.Send returns, or 99 and a
            // toast if it throws.
            sendWorker.ReportProgress(1);
            try
            {
                MessagingCenter.Send<ConfigPage>(this, "SendCfgPacket");
                sendWorker.ReportProgress(100);
            }
            catch
            {
                sendWorker.ReportProgress(99);
                Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Błąd wysyłania", Plugin.Toast.Abstractions.ToastLength.Short);
            }
        }
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            SendCfgFunc();
        }

        /// <summary>
        /// Shows the dialog and sends ReadCfgPacket. It then hides the dialog and shows a success
        /// toast unless the send throws, in which case it shows an error toast.
        /// </summary>
        public async Task ReadConfiguration()
        {
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Odczytywanie konfiguracji...");

            try
            {
                MessagingCenter.Send<ConfigPage>(this, "ReadCfgPacket");
                Globals.progressDlg.HideDlg();
                Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Konfiguracja pobrana poprawnie", Plugin.Toast.Abstractions.ToastLength.Short);
            }
            catch
            {
                Globals.progressDlg.HideDlg();
                Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Błąd pobierania", Plugin.Toast.Abstractions.ToastLength.Short);
            }
        }

        private async void ReadCfg_Clicked(object sender, EventArgs e)
        {
            if (Globals.bluetooth.isConnected())
            {
                readWorker = new BackgroundWorker();
                readWorker.WorkerReportsProgress = true;
                readWorker.DoWork += new DoWorkEventHandler(ReadWorker_DoWork);
                readWorker.ProgressChanged += new ProgressChangedEventHandler(ReadWorker_ProgressChanged);
                readWorker.RunWorkerAsync();
            }
            else
            {
                DisplayAlert("Utracono połączenie", "Przejdź do urządzeń Bluetooth i połącz się ponownie.", "OK");
            }
        }

        /// <summary>
        /// For code 100, the count of received packets is compared with the expected total. Fewer
        /// than 20 packets means the device has only its startup configuration. Otherwise the alert
        /// shows both numbers, for example 45 of 60.
        /// </summary>
        private void ReadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 1)
            {
                Globals.progressDlg.ShowDlg();
                Globals.progressDlg.SetProgressData(0, "Odczyt konfiguracji...");
            }
            if (e.ProgressPercentage == 99)
            {
                Globals.progressDlg.SetProgressData(100, "Błąd odczytu konfiguracji...");
                Globals.progressDlg.HideDlg();
            }
            if (e.ProgressPercentage == 100)
            {
                Globals.progressDlg.SetProgressData(100, "Zakończenie odczytu konfiguracji...");
                Globals.progressDlg.HideDlg();
                if (readPacketCount != viewModel.ConfigDataStore.getCfgItemsCount())
                {
                    if (readPacketCount < 20)
                    {
                        DisplayAlert("Błąd", "Urządzenie niezaprogramowane (posiada jedynie startową konfigurację)!", "OK");
                    }
                    else
                    {
                        DisplayAlert("Błąd", "Pobrano: " + readPacketCount.ToString() + " pakietów z " + viewModel.ConfigDataStore.getCfgItemsCount().ToString() + ". Profil nie kompatybilny z wersją VST?", "OK");
                    }
                }
                else
                {
                    DisplayAlert("Informacja", "Zakończono odczyt powodzeniem", "OK");
                }
            }
        }

        protected void ReadCfgFunc()
        {
            // The count is set to zero before the request is sent, so each packet is counted
            // toward this read.
            readPacketCount = 0;
            readWorker.ReportProgress(1);


            timeSinceLastPacket = System.Environment.TickCount;
            MessagingCenter.Send<ConfigPage>(this, "ReadCfgPacket");
            // The timestamp is stamped again after the send, so the one-second wait runs from the
            // end of the send.
            timeSinceLastPacket = System.Environment.TickCount;

            // Checks once a second whether a second has passed since the last packet. For example,
            // if packets keep arriving every 300 ms, the loop keeps waiting; the first check after
            // they stop ends it.
            while ((System.Environment.TickCount - timeSinceLastPacket < 1000))
            {
                Task.Delay(1000).Wait();
            }

            readWorker.ReportProgress(100);
        }
        private void ReadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReadCfgFunc();
        }

        /// <summary>
        /// Needs two presses within 3000 ms to exit. A press at 10000 ms with lastPress 0 shows the
        /// toast and stores 10000. A second press at 11500 ms is 1500 ms later, so the process is
        /// killed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            long tick = System.DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

            if (tick - lastPress > 3000)
            {
                Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Wciśnij jeszcze raz by zamknąć aplikację", Plugin.Toast.Abstractions.ToastLength.Short);
                lastPress = tick;
                // Returning true consumes the press, so the page stays open.
                return (true);
            }
            else
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                base.OnBackButtonPressed();
                return (false);
            }
        }
    }
}
