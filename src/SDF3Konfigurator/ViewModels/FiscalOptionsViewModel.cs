/*
 * Runs a fiscal-options page that sends short text commands to a device over Bluetooth. Most
 * command handlers show the progress dialog and connect to Globals.currentBt if no link is open.
 * They then encode the command word as code page 1250 bytes and pass them to Globals.SendArray; if
 * the connect returns false or throws, the dialog is hidden and a toast is shown. Replies come
 * back through the Globals.packetRecived handler, which splits them on U+001C and fills the tax,
 * text, date and address properties. RCPHOLD and RCPRESUME share tokenSource and cancellToken,
 * which also end the 600-second countdown shown in Timer.
 */
using Acr.UserDialogs;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Toast;

namespace SDF3Konfigurator.ViewModels
{
    public class FiscalOptionsViewModel : ConfigViewModel
    {
        //Timer
        String _Timer;

        //Tax --locations!
        String _UnText;
        
        /// <summary>
        /// Display text for the seven tax rates, taken from fields 1 to 7 of a GETINFO reply in
        /// this order, each converted by TaxRateToStr.
        /// </summary>
        String _TaxA;
        String _TaxB;
        String _TaxC;
        String _TaxD;
        String _TaxE;
        String _TaxF;
        String _TaxG;

        //Adresses 
        String _Eth0;
        /// <summary>
        /// Together with _Eth0, holds fields 1 and 2 of a GETIP reply, stored without conversion.
        /// </summary>
        String _Wlan0;

        //System dates 
        String _DateFiscalModule;

        public Command ServiceOnCommand { get; set; }
        public Command ServiceOffCommand { get; set; }
        public Command PrintFiscalRepCommand { get; set; }
        public Command GetDevInfoCommand { get; set; }
        public Command GetDevIPCommand { get; set; }
        public Command GetCommTestCommand { get; set; }

        public Command SendCFGClearCommand { get; set; }
        /// <summary>
        /// Runs SendRtcSyncTask, which sends without a connection check and later calls
        /// SendRestartPacket.
        /// </summary>
        public Command SendRtcSyncCommand { get; set; }

        /// <summary>
        /// Null until the first start and never reset in this class, so after one countdown every
        /// Stop sends RCPRESUME and every start calls Stop first.
        /// </summary>
        CancellationTokenSource tokenSource;
        /// <summary>
        /// The countdown loop reads this field on each pass, so it tests whichever token is
        /// current, not the one it started with.
        /// </summary>
        CancellationToken cancellToken;

        public string FiscalTitle { get; set; }

        /// <summary>
        /// Seconds left in the countdown as text; "0" when idle, cancelled or finished. It is
        /// written from the background loop.
        /// </summary>
        public String Timer
        {
            get { return _Timer; }
            set { _Timer = value; OnPropertyChanged("Timer"); }
        }

        public String UnText
        {
            get { return _UnText; }
            set { _UnText = value; OnPropertyChanged("UnText"); }
        }

        public String TaxA
        {
            get { return _TaxA; }
            set { _TaxA = value; OnPropertyChanged("TaxA"); }
        }

        public String TaxB
        {
            get { return _TaxB; }
            set { _TaxB = value; OnPropertyChanged("TaxB"); }
        }

        public String TaxC
        {
            get { return _TaxC; }
            set { _TaxC = value; OnPropertyChanged("TaxC"); }
        }

        public String TaxD
        {
            get { return _TaxD; }
            set { _TaxD = value; OnPropertyChanged("TaxD"); }
        }

        public String TaxE
        {
            get { return _TaxE; }
            set { _TaxE = value; OnPropertyChanged("TaxE"); }
        }

        public String TaxF
        {
            get { return _TaxF; }
            set { _TaxF = value; OnPropertyChanged("TaxF"); }
        }

        public String TaxG
        {
            get { return _TaxG; }
            set { _TaxG = value; OnPropertyChanged("TaxG"); }
        }

        public String Eth0
        {
            get { return _Eth0; }
            set { _Eth0 = value; OnPropertyChanged("Eth0"); }
        }

        public String Wlan0
        {
            get { return _Wlan0; }
            set { _Wlan0 = value; OnPropertyChanged("Wlan0"); }
        }

        public String DateFiscalModule
        {
            get { return _DateFiscalModule; }
            set { _DateFiscalModule = value; OnPropertyChanged("DateFiscalModule"); }
        }

        public FiscalOptionsViewModel()
        {
            FiscalTitle = "Opcje fiskalne";

            ServiceOnCommand = new Command(async () => await StartAsync());
            PrintFiscalRepCommand = new Command(async () => await PrintFiscalReport());
            GetDevInfoCommand = new Command(async () => await GetDevInfo());
            GetDevIPCommand = new Command(async () => await GetDevIP());
            GetCommTestCommand = new Command(() => GetCommTest());

            ServiceOffCommand = new Command(() => Stop());

            SendCFGClearCommand = new Command(()=> SendClearCFGTask());

            SendRtcSyncCommand = new Command(()=> SendRtcSyncTask());

            //Set default data
            Timer = "0";
            // The "-" placeholders stay until a GETINFO or GETIP reply overwrites the matching
            // property.
            UnText = "-";
            TaxA = "-";
            TaxB = "-";
            TaxC = "-";
            TaxD = "-";
            TaxE = "-";
            TaxF = "-";
            TaxG = "-";
            Eth0 = "-";
            Wlan0 = "-";
            DateFiscalModule = "-";

            // Each new instance adds its own handler, so every incoming packet reaches every
            // instance created.
            Globals.packetRecived += Globals_packetRecived;
        }

        /// <summary>
        /// Ends a hold. On an open link StopCommand runs at once; otherwise Connect is awaited and
        /// StopCommand runs only on true. A false result or any exception from Connect hides the
        /// dialog and shows the no-connection toast, and nothing is sent. Because this method is
        /// async void, callers cannot await it or observe its exceptions.
        /// </summary>
        private async void Stop()
        {
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Łączenie...");

            if (Globals.bluetooth.isConnected())
            {
                StopCommand();
                Globals.progressDlg.HideDlg();
            }
            else
            {
                try
                {
                    bool blResult = await Globals.bluetooth.Connect(Globals.currentBt);

                    if (blResult == true)
                    {
                        StopCommand();
                        Globals.progressDlg.HideDlg();
                    }
                    else
                    {
                        Globals.progressDlg.HideDlg();
                        CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                    }
                }
                catch
                {
                    Globals.progressDlg.HideDlg();
                    CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                }
            }
        }

        /// <summary>
        /// Does nothing before the first start. It cancels the token so the countdown exits at its
        /// next check, within about a second, then zeroes Timer and sends RCPRESUME with the second
        /// SendArray argument false.
        /// </summary>
        private void StopCommand()
        {
            if (tokenSource != null)
            {
                tokenSource.Cancel();

                Timer = "0";

                MemoryStream stream = new System.IO.MemoryStream(100);
                BinaryWriter memWriter = new System.IO.BinaryWriter(stream, Encoding.GetEncoding(1250));
                // Write(char[]) writes the encoded characters with no length prefix, so the packet
                // is exactly the nine bytes of RCPRESUME; Write(string) would add a length byte.
                // The 100 above is only an initial capacity, and ToArray returns just the written
                // bytes.
                memWriter.Write("RCPRESUME".ToCharArray());

                Globals.SendArray(stream.ToArray(), false);
            }
        }

        /// <summary>
        /// Follows Stop's connect-then-run pattern. StartAsyncCommand is async void, so HideDlg
        /// runs as soon as it reaches its first await: the dialog closes before the one-second
        /// delay ends and before RCPHOLD is sent.
        /// </summary>
        private async Task StartAsync()
        {
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Łączenie...");

            if (Globals.bluetooth.isConnected())
            {
                StartAsyncCommand();
                Globals.progressDlg.HideDlg();
            }
            else
            {
                try
                {
                    bool blResult = await Globals.bluetooth.Connect(Globals.currentBt);

                    if (blResult == true)
                    {
                        StartAsyncCommand();
                        Globals.progressDlg.HideDlg();
                    }
                    else
                    {
                        Globals.progressDlg.HideDlg();
                        CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                    }
                }
                catch
                {
                    Globals.progressDlg.HideDlg();
                    CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie..", Plugin.Toast.Abstractions.ToastLength.Short);
                }
            }
        }

        /// <summary>
        /// Starts a hold: it stops any earlier run, waits one second, creates a fresh token source,
        /// sends RCPHOLD with the second SendArray argument true, then starts the countdown.
        /// </summary>
        private async void StartAsyncCommand() 
        { 
            //cancel before start
            if(tokenSource != null)
            {
                // Not awaited. On an open link Stop's StopCommand runs before this call returns;
                // otherwise the connect may still be pending during the delay below.
                Stop();
            }

            // Until the new source is created below, cancellToken still holds the cancelled token,
            // so an earlier loop that checks within this second exits.
            await Task.Delay(1000);

            //prepare
            tokenSource = new CancellationTokenSource();
            cancellToken = tokenSource.Token;


            MemoryStream stream = new MemoryStream(100);
            BinaryWriter memWriter = new BinaryWriter(stream, Encoding.GetEncoding(1250));
            memWriter.Write("RCPHOLD".ToCharArray());

            Globals.SendArray(stream.ToArray(), true);

            // StartNew with an async lambda returns a Task<Task>, and awaiting it waits only until
            // the lambda's first await, so the countdown keeps running after this method returns.
            // The token passed here only stops the lambda from starting if it is already
            // cancelled.
            await Task.Factory.StartNew(async () => {

                // Shows 600 down to 1, one value per second; at 0 or on cancellation it shows "0"
                // and exits. Example: on the third pass Timer reads "598".
                int i = 600;

                while (i >= 0)
                {
                    if(i==0 || cancellToken.IsCancellationRequested)
                    {
                        Timer = "0";
                        break;
                    }

                    Timer = i.ToString();

                    await Task.Delay(1000);
                    i--;
                }

            },cancellToken);
            
        }

        /// <summary>
        /// Same connect-then-run pattern; PrintFiscalReportCommand is synchronous, so the dialog
        /// hides only after FISCREP has gone to SendArray.
        /// </summary>
        private async Task PrintFiscalReport()
        {
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Łączenie...");

            if (Globals.bluetooth.isConnected())
            {
                PrintFiscalReportCommand();
                Globals.progressDlg.HideDlg();
            }
            else
            {
                try
                {
                    bool blResult = await Globals.bluetooth.Connect(Globals.currentBt);

                    if (blResult == true)
                    {
                        PrintFiscalReportCommand();
                        Globals.progressDlg.HideDlg();
                    }
                    else
                    {
                        Globals.progressDlg.HideDlg();
                        CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                    }
                }
                catch
                {
                    Globals.progressDlg.HideDlg();
                    CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                }
            }
        }

        /// <summary>
        /// Sends the seven bytes of FISCREP and shows the toast at once; the toast does not wait
        /// for or depend on any reply.
        /// </summary>
        private void PrintFiscalReportCommand()
        {
            MemoryStream stream = new System.IO.MemoryStream(100);
            BinaryWriter memWriter = new System.IO.BinaryWriter(stream, Encoding.GetEncoding(1250));
            memWriter.Write("FISCREP".ToCharArray());

            Globals.SendArray(stream.ToArray(), false);
            CrossToastPopUp.Current.ShowToastMessage("Drukowanie raportu fiskalnego", Plugin.Toast.Abstractions.ToastLength.Short);
        }

        /// <summary>
        /// Same connect-then-run pattern; the dialog stays up through GetInfoCommand's one-second
        /// blocking pause.
        /// </summary>
        private async Task GetDevInfo()
        {
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Łączenie...");

            if (Globals.bluetooth.isConnected())
            {
                GetInfoCommand();
                Globals.progressDlg.HideDlg();
            }
            else
            {
                try
                {
                    bool blResult = await Globals.bluetooth.Connect(Globals.currentBt);

                    if (blResult == true)
                    {
                        GetInfoCommand();
                        Globals.progressDlg.HideDlg();
                    }
                    else
                    {
                        Globals.progressDlg.HideDlg();
                        CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                    }
                }
                catch
                {
                    Globals.progressDlg.HideDlg();
                    CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                }
            }
        }

        /// <summary>
        /// Same as GetDevInfo but with GETIP, whose reply fills Eth0 and Wlan0.
        /// </summary>
        private async Task GetDevIP()
        {
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Łączenie...");

            if (Globals.bluetooth.isConnected())
            {
                GetIPCommand();
                Globals.progressDlg.HideDlg();
            }
            else
            {
                try
                {
                    bool blResult = await Globals.bluetooth.Connect(Globals.currentBt);

                    if (blResult == true)
                    {
                        GetIPCommand();
                        Globals.progressDlg.HideDlg();
                    }
                    else
                    {
                        Globals.progressDlg.HideDlg();
                        CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                    } 
                }
                catch
                {
                    Globals.progressDlg.HideDlg();
                    CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                }
            }
        }

        /// <summary>
        /// Sends COMMTEST without checking or opening the Bluetooth link and shows the toast
        /// whatever the outcome.
        /// </summary>
        private void GetCommTest()
        {
            MemoryStream stream = new System.IO.MemoryStream(100);
            BinaryWriter memWriter = new System.IO.BinaryWriter(stream, Encoding.GetEncoding(1250));
            memWriter.Write("COMMTEST".ToCharArray());

            Globals.SendArray(stream.ToArray(), false);
            CrossToastPopUp.Current.ShowToastMessage("Test komunikacji repozytorium", Plugin.Toast.Abstractions.ToastLength.Short);
        }

        /// <summary>
        /// Sends GETINFO, blocks the calling thread for one second with Thread.Sleep, then calls
        /// Globals.TryReadBt. A packet whose first field is GETINFO is parsed in
        /// Globals_packetRecived.
        /// </summary>
        private void GetInfoCommand()
        {
            MemoryStream stream = new System.IO.MemoryStream(100);
            BinaryWriter memWriter = new System.IO.BinaryWriter(stream,Encoding.GetEncoding(1250));
            memWriter.Write("GETINFO".ToCharArray());

            Globals.SendArray(stream.ToArray(), false);

            Thread.Sleep(1000);
            Globals.TryReadBt();
        }

        /// <summary>
        /// Same sequence as GetInfoCommand, using GETIP.
        /// </summary>
        private void GetIPCommand()
        {
            MemoryStream stream = new System.IO.MemoryStream(100);
            BinaryWriter memWriter = new System.IO.BinaryWriter(stream,Encoding.GetEncoding(1250));
            memWriter.Write("GETIP".ToCharArray());

            Globals.SendArray(stream.ToArray(), false);

            Thread.Sleep(1000);
            Globals.TryReadBt();
        }

        /// <summary>
        /// Turns a rate in hundredths of a percent into text. The exact strings "10000" and "10100"
        /// are matched before any parsing. Any other value is parsed as an int and split into a
        /// whole part and a two-digit fraction: "2300" gives "23.00%", "5" gives "0.05%". Null,
        /// non-numeric or out-of-range input throws inside int.Parse, and the catch turns it into
        /// "Nieznana".
        /// </summary>
        private string TaxRateToStr(string taxRate)
        {
            string ret = "";

            try
            {
                if(taxRate == "10000")
                {
                    ret = "Zwolniona";
                }else if(taxRate == "10100")
                {
                    ret = "Nieużywana";
                }
                else
                {
                    int intval = int.Parse(taxRate);

                    ret = $"{intval/100}.{intval%100:D2}%";
                }
            }
            catch (Exception e)
            {
                ret = "Nieznana";
            }

            return ret;
            //    10000 = Zwolniona;
            //    10100 = Nieużywana;
            //    wartość = wartość/100 + "%"; (przykładowo: wartość = 800 => 8.00%)
        }


        /// <summary>
        /// Decodes each packet as ASCII, so any byte above 127 becomes '?', then splits it on
        /// U+001C. Field 0 selects the command, and packets with any other first field change
        /// nothing. Returns true in every case.
        /// </summary>
        private bool Globals_packetRecived(byte[] data)
        {
            string str = Encoding.ASCII.GetString(data);

            string[] pakt = str.Split('\u001C');

            // Expects at least ten fields: the seven rates, then UnText and the module date, both
            // stored as received. A shorter reply throws IndexOutOfRangeException after the
            // earlier properties have already been set.
            if(pakt[0] == "GETINFO")
            {
                TaxA = TaxRateToStr(pakt[1]);
                TaxB = TaxRateToStr(pakt[2]);
                TaxC = TaxRateToStr(pakt[3]);
                TaxD = TaxRateToStr(pakt[4]);
                TaxE = TaxRateToStr(pakt[5]);
                TaxF = TaxRateToStr(pakt[6]);
                TaxG = TaxRateToStr(pakt[7]);
                UnText = pakt[8];
                DateFiscalModule = pakt[9];
            }

            // Needs at least three fields.
            if(pakt[0] == "GETIP")
            {
                Eth0 = pakt[1];
                Wlan0 = pakt[2];
            }

            return true;
        }


        /// <summary>
        /// Sends CFGCLEAR and shows the success toast without waiting for a reply. It has no
        /// confirmation or connection check of its own; SendClearCFGTask provides both.
        /// </summary>
        public void SendClearCFG()
        {
            MemoryStream stream = new System.IO.MemoryStream(100);
            BinaryWriter memWriter = new System.IO.BinaryWriter(stream, Encoding.GetEncoding(1250));
            memWriter.Write("CFGCLEAR".ToCharArray());

            Globals.SendArray(stream.ToArray(), false);
            CrossToastPopUp.Current.ShowToastMessage("Usunięto konfigurację VST", Plugin.Toast.Abstractions.ToastLength.Short);
        }

        /// <summary>
        /// Sends RTCSYNC with no connection check and shows a toast. After five seconds it calls
        /// SendRestartPacket, and the command regains control at that delay.
        /// </summary>
        public async void SendRtcSyncTask()
        {
            MemoryStream stream = new System.IO.MemoryStream(100);
            BinaryWriter memWriter = new System.IO.BinaryWriter(stream, Encoding.GetEncoding(1250));
            memWriter.Write("RTCSYNC".ToCharArray());

            Globals.SendArray(stream.ToArray(), false);
            CrossToastPopUp.Current.ShowToastMessage("Zlecono synchronizację czasu z VST", Plugin.Toast.Abstractions.ToastLength.Short);
            
            await Task.Delay(5000);
            SendRestartPacket();
        }

        /// <summary>
        /// Cancelling the confirmation returns before the progress dialog appears. After Ok,
        /// SendClearCFG runs on an open or newly opened link using the same connect pattern.
        /// </summary>
        private async Task SendClearCFGTask()
        {
            //Confirm action
            if(! await UserDialogs.Instance.ConfirmAsync("Czy napewno usunąć konfigurację z VST?", "Usuwanie", "Ok", "Anuluj"))
            {
                return;
            }

            //Send    
            //Connect and send or
            //Just send 
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Łączenie...");

            if (Globals.bluetooth.isConnected())
            {
                SendClearCFG();
                Globals.progressDlg.HideDlg();
            }
            else
            {
                try
                {
                    bool blResult = await Globals.bluetooth.Connect(Globals.currentBt);

                    if (blResult == true)
                    {
                        SendClearCFG();
                        Globals.progressDlg.HideDlg();
                    }
                    else
                    {
                        Globals.progressDlg.HideDlg();
                        CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                    }
                }
                catch
                {
                    Globals.progressDlg.HideDlg();
                    CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                }
            }


        }

    }
}
