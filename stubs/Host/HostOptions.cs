// The host's options (what the phone and its surroundings are: data folder, paired devices, Wi-Fi networks in
// reach, the devices' fiscal module), parsed from the command line, and the user who answers dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms.StandIn;

namespace SDF3Konfigurator.Host
{
    public class HostOptions
    {
        public const string Usage =
@"usage: dotnet run --project stubs/Host [-- OPTIONS]; then commands, one a line, on standard input
  --data DIR                 database, server storage, update files, logcat.txt (default ./sdf3-data)
  --device NAME,MAC[,away]   a paired SDF3 device, in reach unless 'away' (repeatable; default SDF3-0001,00:80:E1:00:00:01)
  --wifi SSID,MHz            a Wi-Fi network in reach, e.g. Myjnia,2437 (repeatable; default none)
  --fiscal A,B,C,D,E,F,G,UNIQUE,DATE   the devices' fiscal module: tax rates in hundredths of a percent
                             (10000 exempt, 10100 unused), unique number, date (default all unused, no number)
" + Commands;

        public const string Commands =
@"commands: show | tap TEXT|NAME | type NAME TEXT | toggle NAME | pick NAME ITEM|INDEX | back | up | menu
  | answer [TEXT] | open PAGE | coin N | wait SECONDS | quit";

        public string DataDir { get; set; } = "./sdf3-data";
        /// <summary>The paired devices; none given: SDF3-0001, in reach.</summary>
        public List<(string Name, string Mac, bool InReach)> Devices { get; } = new List<(string, string, bool)>();
        public List<(string Ssid, int MHz)> Networks { get; } = new List<(string, int)>();
        public string[] Fiscal { get; set; } = { "10100", "10100", "10100", "10100", "10100", "10100", "10100", "", "" };
        /// <summary>Where the host prints (screens, dialogs, toasts, progress, the devices' prints).</summary>
        public TextWriter Out { get; set; } = Console.Out;
        /// <summary>Who answers dialogs; null: the console user (the 'answer' command).</summary>
        public IUser User { get; set; }
        /// <summary>How long a command may take to settle at most.</summary>
        public int SettleSeconds { get; set; } = 120;

        public static HostOptions Parse(string[] args)
        {
            var o = new HostOptions();
            for (int i = 0; i < args.Length; i++)
            {
                string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                string[] Parts(int min, int max)
                {
                    var opt = args[i];
                    var p = Value().Split(',');
                    return p.Length >= min && p.Length <= max ? p : throw new ArgumentException("bad " + opt + " " + args[i]);
                }
                switch (args[i])
                {
                    case "--data": o.DataDir = Value(); break;
                    case "--device":
                        var d = Parts(2, 3);
                        o.Devices.Add((d[0], d[1], d.Length < 3 || d[2] != "away"));
                        break;
                    case "--wifi":
                        var w = Parts(2, 2);
                        o.Networks.Add((w[0], int.TryParse(w[1], out var mhz) ? mhz : throw new ArgumentException("bad MHz " + w[1])));
                        break;
                    case "--fiscal": o.Fiscal = Parts(9, 9); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return o;
        }
    }
}
