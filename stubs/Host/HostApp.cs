// Stands for the Android head's MainActivity (002): boots the app on the stand-ins (code pages, main thread, the
// platform services, the server settings, new App(), loaded), and for the phone's screen and the person who uses
// it: Execute runs one console command (see HostOptions.Usage) on the stand-in's main thread, then lets it settle.
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SDF3Konfigurator.Models;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;

namespace SDF3Konfigurator.Host
{
    public class HostApp
    {
        public HostOptions Options { get; }
        /// <summary>The paired SDF3 devices.</summary>
        public IReadOnlyList<Sdf3Device> Devices { get; }
        public Bluetooth Bluetooth { get; }
        public bool Quit { get; private set; }

        readonly Recorder output;
        readonly ConsoleUser consoleUser;

        HostApp(HostOptions o)
        {
            Options = o;
            output = new Recorder(o.Out);
            var paired = o.Devices.Count > 0 ? o.Devices : new List<(string Name, string Mac, bool InReach)> { ("SDF3-0001", "00:80:E1:00:00:01", true) };
            Devices = paired.Select(d => new Sdf3Device(d.Name, d.Mac, d.InReach, output) { Fiscal = (string[])o.Fiscal.Clone() }).ToList();
            Bluetooth = new Bluetooth(Devices, output);
            consoleUser = o.User == null ? new ConsoleUser(output) : null;
        }

        public static HostApp Boot(HostOptions options)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); // built into Android's runtime
            Directory.CreateDirectory(options.DataDir);
            var h = new HostApp(options);
            MainThread.Start();
            http ??= Listen();
            User.Current = (IUser)h.consoleUser ?? options.User;
            DependencyService.RegisterSingleton<IBluetooth>(h.Bluetooth);
            DependencyService.RegisterSingleton<IWifi>(new Wifi(options.Networks, h.output));
            DependencyService.RegisterSingleton<IProgressDlg>(new ProgressDlg(h.output));
            DependencyService.RegisterSingleton<IAppVersionProvider>(new AppVersionProvider());
            DependencyService.RegisterSingleton<ISQLiteDb>(new SQLiteDb(options.DataDir));

            // The maker's profile server and update storage: the stand-in, and the app's addresses pointed at it.
            var server = new ProfileServer(options.DataDir);
            server.Start();
            ApiClient.url = server.Url;
            ApiClient.storageUrl = server.Url + "upd_storage/";

            App app = null;
            MainThread.Run(() => app = new App());
            Screen.Load(app);
            h.Settle();
            return h;
        }

        /// <summary>Runs one console command; returns what was printed meanwhile (also written to Options.Out).</summary>
        public string Execute(string commandLine)
        {
            output.Take();
            var line = commandLine.Trim();
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            string First() => arg.Split(' ')[0];
            string Rest() => arg.IndexOf(' ') < 0 ? "" : arg.Substring(arg.IndexOf(' ') + 1);
            try
            {
                switch (cmd.ToLowerInvariant())
                {
                    case "": case "#": break;
                    case "show": output.Write(Screen.Print()); break;
                    case "tap": Screen.Tap(arg); break;
                    case "type": Screen.Type(First(), Rest()); break;
                    case "toggle": Screen.Toggle(arg); break;
                    case "pick": Screen.Pick(First(), Rest()); break;
                    case "back": if (!Screen.Back()) output.WriteLine("(the app goes to the background)"); break;
                    case "up": Screen.Up(); break;
                    case "menu": Screen.Menu(); break;
                    case "answer":
                        if (consoleUser == null) throw new InvalidOperationException("the user is not the console");
                        consoleUser.Answer(arg == "" ? null : arg);
                        break;
                    case "open":
                        var type = typeof(App).Assembly.GetType("SDF3Konfigurator.Views." + arg)
                            ?? throw new InvalidOperationException("No page SDF3Konfigurator.Views." + arg);
                        MainThread.Run(() => Screen.Visible.Navigation.PushModalAsync(new NavigationPage((Page)Activator.CreateInstance(type))));
                        break;
                    case "coin":
                        (Bluetooth.Linked ?? throw new InvalidOperationException("no device connected")).Coin(int.Parse(arg));
                        break;
                    case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture))); break;
                    case "quit": Quit = true; break;
                    default: throw new InvalidOperationException("unknown command; " + HostOptions.Commands);
                }
            }
            catch (Exception e)
            {
                output.WriteLine("! " + (e is InvalidOperationException || e is FormatException ? e.Message : e.ToString()));
            }
            if (!Quit && !Settle()) output.WriteLine($"(still busy after {Options.SettleSeconds} s)");
            return output.Take();
        }

        // The app's HTTP requests under way (the runtime's http.client.active_requests) and when the last one ended.
        static long httpActive, httpEnded;
        static MeterListener http;
        static MeterListener Listen()
        {
            var l = new MeterListener();
            l.InstrumentPublished = (i, me) => { if (i.Meter.Name == "System.Net.Http" && i.Name == "http.client.active_requests") me.EnableMeasurementEvents(i); };
            l.SetMeasurementEventCallback<long>((i, change, tags, state) =>
            {
                Interlocked.Add(ref httpActive, change);
                Interlocked.Exchange(ref httpEnded, Environment.TickCount64);
            });
            l.Start();
            return l;
        }

        // Settled: the main thread quiet, no HTTP request under way or just ended (its answer is on its way to the
        // main thread), and nothing queued for the thread pool, where the app's database work (its writes are not
        // awaited) waits for a thread. False when SettleSeconds passed first.
        bool Settle()
        {
            var until = DateTime.Now.AddSeconds(Options.SettleSeconds);
            while (MainThread.Settle(maxMs: Options.SettleSeconds * 1000))
            {
                if (ThreadPool.PendingWorkItemCount == 0 && Interlocked.Read(ref httpActive) == 0
                    && Environment.TickCount64 - Interlocked.Read(ref httpEnded) >= 300) return true;
                if (DateTime.Now > until) return false;
                Thread.Sleep(10);
            }
            return false;
        }

        // Passes everything on to the host's output (from any thread) and keeps a copy of what was written since the last Take.
        sealed class Recorder : TextWriter
        {
            readonly TextWriter inner;
            readonly StringBuilder kept = new StringBuilder();
            public Recorder(TextWriter inner) => this.inner = inner;
            public override Encoding Encoding => inner.Encoding;
            public override void Write(char value) => Write(value.ToString());
            public override void WriteLine(string value) => Write(value + NewLine);
            public override void Write(string value) { lock (kept) { kept.Append(value); inner.Write(value); inner.Flush(); } }
            public string Take() { lock (kept) { var s = kept.ToString(); kept.Clear(); return s; } }
        }
    }
}
