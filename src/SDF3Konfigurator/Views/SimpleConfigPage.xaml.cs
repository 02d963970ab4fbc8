/*
 * Lets the user push, pull and restart the device configuration over Bluetooth, and opens the
 * sub-configuration pages from a list. The send and read buttons show the shared progress dialog
 * and connect to Globals.currentBt if needed. They then start a BackgroundWorker whose DoWork
 * posts a MessagingCenter message and reports codes 1, 99 or 100, which the ProgressChanged
 * handlers turn into dialog updates and alerts. Incoming packets reach Globals_packetRecived
 * through Globals.packetRecived, attached in OnAppearing and detached in OnDisappearing. The
 * packets are written into cfgViewModel's data store and counted in readPacketCount, which the
 * read-completion handler checks against the store's item count.
 */
using SDF3Konfigurator.Models;

using SDF3Konfigurator.Views;

using SDF3Konfigurator.ViewModels;
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using System.ComponentModel;
using Plugin.Toast;

using System.Text;
using System.Collections.Generic;

namespace SDF3Konfigurator.Views
{
    public partial class SimpleConfigPage : ContentPage

    {
        /// <summary>
        /// viewModel is the page's binding context (title and menu list); cfgViewModel owns the
        /// config data store that received packets update.
        /// </summary>
        SimpleConfigViewModel viewModel;
        ConfigViewModel cfgViewModel;

        
        /// <summary>
        /// Milliseconds of the last back press; it starts at 0, so the first press is always far
        /// outside the 3000 ms window.
        /// </summary>
        long lastPress;

        /// <summary>
        /// Counts every received packet, including ones that are not stored; reset only by
        /// ReadCfgFunc.
        /// </summary>
        int readPacketCount;

        /// <summary>
        /// Holds Environment.TickCount from the latest packet, and is set back to 0 once the count
        /// reaches the store's item count.
        /// </summary>
        long timeSinceLastPacket=0;

        /// <summary>
        /// Both workers are replaced with new instances on every send or read command.
        /// </summary>
        BackgroundWorker sendWorker;
        BackgroundWorker readWorker;

        public SimpleConfigPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new SimpleConfigViewModel();
            cfgViewModel = new ConfigViewModel();
        }
        
        //odebranie pakietu Bluetooth
        private bool Globals_packetRecived(byte[] data)
        {
            List<string> items = new List<string>();
            StringBuilder item = new StringBuilder();
            timeSinceLastPacket = Environment.TickCount;


            // Splits the packet on 0x1C bytes; for example, bytes A 1C B 1C C 1C D give the four
            // fields "A", "B", "C" and "D".
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == 0x1C)
                {
                    items.Add(item.ToString());
                    item = new StringBuilder();

                }
                else
                {
                    // Decoding one byte at a time works because code page 1250 maps each byte to
                    // exactly one character.
                    char[] stri = Encoding.GetEncoding(1250).GetChars(data, i, 1);
                    item.Append(stri);
                }
            }

            // Adds the text after the last separator, so n separators always give n+1 fields, and
            // a trailing 0x1C gives an empty last field.
            items.Add(item.ToString());

            ConfigItem ci = new ConfigItem();

            // Only four-field packets update the store: field 2 is the item name and field 3 its
            // value, while fields 0 and 1 are ignored.
            if (items.Count == 4)
            {
                ci.name = items[2];
                ci.value1 = items[3];

                // The returned task is not awaited, so the packet handler continues before the
                // store update completes.
                cfgViewModel.ConfigDataStore.UpdateItemAsync(ci);

            }

            // Counted even when the packet was not stored, so malformed packets still add to the
            // total checked after a read.
            readPacketCount++;
            Globals.progressDlg.SetProgressData(readPacketCount, ("Pobieranie " + ci.name));


            if (readPacketCount == cfgViewModel.ConfigDataStore.getCfgItemsCount())
            {
                timeSinceLastPacket = 0;
            }

            return true;
        }

        
        /// <summary>
        /// Runs on the worker thread. Progress 1 opens the dialog, 100 reports success once Send
        /// returns, and 99 reports failure if the Send call throws.
        /// </summary>
        protected void SendCfgFunc()
        {
            sendWorker.ReportProgress(1);
            
            try
            {
                MessagingCenter.Send(this, "SimpleSendCfgPacket");

                sendWorker.ReportProgress(100);
            }
            catch
            {
                sendWorker.ReportProgress(99);
  
                CrossToastPopUp.Current.ShowToastMessage("Błąd wysyłania");

            }


        }

        //wyślij do SDF3
        async void SendCfg_Clicked(object sender, EventArgs e)
        {
            // The dialog is hidden right after the worker starts, before it finishes; the worker's
            // code 1 shows it again for the send phase.
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Łączenie...");

            if (Globals.bluetooth.isConnected())
            {
                SendCfgCommand();
                Globals.progressDlg.HideDlg();
            }
            else
            {

                try
                {
                    // A false result and an exception from Connect lead to the same dialog hide
                    // and toast.
                    if (await Globals.bluetooth.Connect(Globals.currentBt))
                    {

                        SendCfgCommand();
                        Globals.progressDlg.HideDlg();
                    }
                    else
                    {
                        Globals.progressDlg.HideDlg();
                        CrossToastPopUp.Current.ShowToastMessage($"Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.");
                    }
                }
                catch
                {
                    Globals.progressDlg.HideDlg();
                    CrossToastPopUp.Current.ShowToastMessage($"Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.");
                }
            }


            
        }

        /// <summary>
        /// WorkerReportsProgress must be true because SendCfgFunc calls ReportProgress, which
        /// BackgroundWorker rejects with InvalidOperationException otherwise.
        /// </summary>
        private void SendCfgCommand() {

            sendWorker = new BackgroundWorker();
            sendWorker.WorkerReportsProgress = true;

            sendWorker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            sendWorker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
            sendWorker.RunWorkerAsync();

        }

        /// <summary>
        /// Maps the worker's codes to UI: 1 opens the dialog, 99 shows an error alert, and 100
        /// shows a success alert; any other value does nothing.
        /// </summary>
        void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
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

                DisplayAlert("Sukces", "Konfiguracja została wysłana.", "OK");

            }
        }

        void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            SendCfgFunc();
        }



        /// <summary>
        /// The count is reset before the request so only packets answering this read are counted;
        /// code 100 is reported as soon as Send returns.
        /// </summary>
        protected void ReadCfgFunc()
        {
            readPacketCount = 0;
            readWorker.ReportProgress(1);
                MessagingCenter.Send(this, "SimpleReadCfgPacket");         
            
            readWorker.ReportProgress(100);
        }

        //odczytaj z SDF3
        async void ReadCfg_Clicked(object sender, EventArgs e)
        {
            // Uses the same connect-then-start pattern as SendCfg_Clicked, but starts the read
            // worker instead.
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Łączenie...");
            if (Globals.bluetooth.isConnected())
            {
                ReadCfgCommand();
                Globals.progressDlg.HideDlg();

            }
            else
            {
                try
                {
                    if (await Globals.bluetooth.Connect(Globals.currentBt))
                    {


                        ReadCfgCommand();
                        Globals.progressDlg.HideDlg();

                    }
                    else
                    {
                        Globals.progressDlg.HideDlg();
                        CrossToastPopUp.Current.ShowToastMessage($"Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.");
                    }
                }
                catch
                {
                    Globals.progressDlg.HideDlg();
                    CrossToastPopUp.Current.ShowToastMessage($"Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.");
                }
            }
        }

        private void ReadCfgCommand(){
            readWorker = new BackgroundWorker();
            readWorker.WorkerReportsProgress = true;

            readWorker.DoWork += new DoWorkEventHandler(ReadWorker_DoWork);
            readWorker.ProgressChanged += new ProgressChangedEventHandler(ReadWorker_ProgressChanged);
            readWorker.RunWorkerAsync();
        }

        
        /// <summary>
        /// Code 100 closes the dialog and compares the packets counted so far with the store's item
        /// count.
        /// </summary>
        void ReadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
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

                // For example, with 40 packets counted and 42 items, the alert reads "Pobrano: 40
                // pakietów z 42. Ponów odczyt!", while 42 of 42 shows the success message.
                if(readPacketCount != viewModel.ConfigDataStore.getCfgItemsCount())
                    DisplayAlert("Błąd", "Pobrano: "+ readPacketCount +" pakietów z "+ viewModel.ConfigDataStore.getCfgItemsCount() + ". Ponów odczyt!" , "OK");
                else
                    DisplayAlert("Informacja", "Zakończono odczyt powodzeniem", "OK");


            }

        }

        void ReadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReadCfgFunc();    
        }




        //Widok list
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {

            // A null or non-Item selection returns at once, without navigating or clearing the
            // selection.
            var item = args.SelectedItem as Item;
            if (item == null)
                return;

            // Ids "1" to "7" each push one settings page; any other id only clears the selection.
            switch (item.Id)
            {

                case "1":
                    await Navigation.PushAsync(new CommunicationConfigPage());
                    break;
                case "2":
                    await Navigation.PushAsync(new EthConfigPage());
                    break;
                case "3":
                    await Navigation.PushAsync(new WlanConfigPage());
                    break;
                case "4":
                    await Navigation.PushAsync(new ModemConfigPage());
                    break;
                case "5":
                    await Navigation.PushAsync(new CoinsDetectorPage());
                    break;
                case "6":
                    await Navigation.PushAsync(new FiscalOptionsPage());
                    break;
                case "7":
                    await Navigation.PushAsync(new LogPage());
                break;
            }

            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new NewItemPage()));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if(Globals.profile!=null)
                viewModel.Title = "Konfiguracja: " + Globals.profile.name;

            // The handler is attached on every appearance and detached in OnDisappearing; these
            // must stay paired, since a second attachment would run the handler twice per packet
            // and double readPacketCount.
            Globals.ClearPacketRecived();
            Globals.packetRecived += Globals_packetRecived;

            // Items load only when the lists are empty, so returning to the page does not reload
            // them.
            if (viewModel.Items.Count == 0)
                viewModel.LoadItemsCommand.Execute(null);

            if (cfgViewModel.Items.Count == 0)
                if (cfgViewModel.LoadItemsCommand != null)
                    cfgViewModel.LoadItemsCommand.Execute(null);

            // Paired with Unsubscribe in OnDisappearing, so the view model listens only while the
            // page is visible.
            cfgViewModel.Subscribe();

        }

        protected override void OnDisappearing()
        {
            Globals.packetRecived -= Globals_packetRecived;
            cfgViewModel.Unsubscribe();
            base.OnDisappearing();
        }


        //backbutton press
        protected override bool OnBackButtonPressed()
        {
            // Current UTC time in milliseconds, in the same unit as lastPress.
            long currentTime = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

            // A second press within 3000 ms ends the process; for example, presses at 10000 and
            // 11500 (gap 1500) close the app, while a press at 14000 after 10000 (gap 4000) only
            // shows the toast again.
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

            // Returning true consumes the back press, so the page is not popped.
            return true;

        }




        //odczyt konfiguracji
        public async Task ReadConfiguration()
        {
            // Contains no await, so it runs synchronously. Unlike ReadCfgFunc, it neither resets
            // readPacketCount nor waits for packets before reporting success.
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Odczytywanie konfiguracji...");
            try
            {
                MessagingCenter.Send(this, "SimpleReadCfgPacket");
                Globals.progressDlg.HideDlg();
                CrossToastPopUp.Current.ShowToastMessage($"Konfiguracja pobrana poprawnie");

            }
            catch
            {
                Globals.progressDlg.HideDlg();
                CrossToastPopUp.Current.ShowToastMessage("Błąd pobierania");
            }

        }


        //przycisk do odczytu konfiguracji
        async void BtnReadConfig_Clicked(object sender, EventArgs e)
        {

            //Jeśli mamy podłączony Bluetooth, to wykonaj
            if (Globals.bluetooth.isConnected())
            {
                // This path needs an existing connection and never tries to connect by itself.
                await ReadConfiguration();
            }
            else
            {
                //Jeśli nie mamy podłącznoego B, to wyświetl, że trzeba
                DisplayAlert("Brak połączenia Bluetooth", "Jeśli ustanowiłeś połączenie, to poczekaj kilka sekund i spróbuj ponownie. Jeśli nie, połącz się z urządzeniem.", "Ok");

            }

        }

        /// <summary>
        /// SendRestartCommand is awaited, so the dialog stays open through the whole restart,
        /// including the one-minute wait and the reconnect attempts.
        /// </summary>
        private async void SendRestart_Clicked(object sender, EventArgs e)
        {
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Łączenie...");

            if (Globals.bluetooth.isConnected())
            {
                await SendRestartCommand();
                Globals.progressDlg.HideDlg();
            }
            else
            {

                try
                {
                    if (await Globals.bluetooth.Connect(Globals.currentBt))
                    {

                        await SendRestartCommand();
                        Globals.progressDlg.HideDlg();
                    }
                    else
                    {
                        Globals.progressDlg.HideDlg();
                        CrossToastPopUp.Current.ShowToastMessage($"Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.");
                    }
                }
                catch
                {
                    Globals.progressDlg.HideDlg();
                    CrossToastPopUp.Current.ShowToastMessage($"Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.");
                }
            }
        }

        private async Task SendRestartCommand(){


            // Re-checked here because the method may also be reached while the link is down.
            if (Globals.bluetooth.isConnected())
            {
                try
                {
                    Globals.progressDlg.ShowDlg();
                    Globals.progressDlg.SetProgressData(0, "Restart urządzenia. Proszę czekać...");
                    // The restart request is sent before the link is dropped, so the device
                    // receives it while it is still connected.
                    MessagingCenter.Send(this, "SimpleSendRestartPacket");
                    Globals.bluetooth.Disconnect();
                }
                catch
                {
                    CrossToastPopUp.Current.ShowToastMessage("Błąd wysyłania komendy");
                }

                // Waits 60000 ms (one minute) for the device to reboot before reconnecting.
                await Task.Delay(60000);
                
                // Stops at the first Connect call that does not throw, whatever its boolean
                // result. If every call throws, retry goes 4, 3, 2, 1, 0, so there are four
                // attempts with no delay between them.
                int retry = 4;

                while (true)
                {
                    try
                    {

                        await Globals.bluetooth.Connect(Globals.currentBt);
                        break;
                    }
                    catch
                    {
                    }

                    if (--retry == 0)
                        break;
                }

                // This single check covers both a Connect that returned false and four throwing
                // attempts.
                if (!Globals.bluetooth.isConnected())
                {
                    CrossToastPopUp.Current.ShowToastMessage("Brak możliwości automatycznego połączenia. Spróbuj wykonać połączenie ręcznie");
                }
            }
            else
            {

               
                    // With no connection, only one connect attempt is made and no restart packet
                    // is sent.
                    try
                    {
                        await Globals.bluetooth.Connect(Globals.currentBt);
                    }
                    catch
                    {
                        CrossToastPopUp.Current.ShowToastMessage($"Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.");
                    }
                
            }
                // Runs in both branches; the caller also hides the dialog afterwards.
                Globals.progressDlg.HideDlg();

        }
    }
}
