// Stands for an SDF3 device (the payment controller) at the far end of the Bluetooth link: the device side of the
// packet protocol (STX, Base64 of the payload, CRC-32 of that Base64 as 8 hex digits, EOT; ACK or NAK for each
// frame; payload fields split by 0x1C, text in Windows-1250), its stored configuration, its fiscal module, its
// display and printer (printed to the host's output, each line starting with the device's name).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Text;

namespace SDF3Konfigurator.Host
{
    public class Sdf3Device
    {
        const byte STX = 2, EOT = 4, ACK = 6, NAK = 21;
        static readonly Encoding Text = Encoding.GetEncoding(1250);

        public string Name { get; }
        public string Mac { get; }
        public bool InReach { get; set; }
        /// <summary>The stored configuration, group/name → value, in the order stored; empty when new.</summary>
        public Dictionary<(string Group, string Name), string> Config { get; } = new Dictionary<(string, string), string>();
        /// <summary>The fiscal module (HostOptions.Fiscal): tax rates A–G, unique number, date.</summary>
        public string[] Fiscal { get; set; }
        public bool Linked { get; private set; }
        public bool Logging { get; private set; }
        public bool ServiceMode { get; private set; }

        readonly TextWriter output;
        readonly List<byte> toPhone = new List<byte>(), frame = new List<byte>();
        bool inFrame;
        DateTime bootedAt = DateTime.MinValue;

        public Sdf3Device(string name, string mac, bool inReach, TextWriter output)
        {
            Name = name; Mac = mac; InReach = inReach; this.output = output;
        }

        /// <summary>In reach and not restarting.</summary>
        public bool Reachable => InReach && DateTime.Now >= bootedAt;

        public void Link() { lock (toPhone) { Linked = true; toPhone.Clear(); frame.Clear(); inFrame = false; } }
        public void Unlink() { lock (toPhone) Linked = false; }

        /// <summary>Bytes from the phone.</summary>
        public void Receive(byte[] data, int offset, int count)
        {
            lock (toPhone)
                for (int i = offset; i < offset + count; i++)
                {
                    byte b = data[i];
                    if (b == STX) { inFrame = true; frame.Clear(); }
                    else if (!inFrame) continue; // the phone's ACK/NAK for our frames
                    else if (b != EOT) frame.Add(b);
                    else { inFrame = false; OnFrame(frame.ToArray()); }
                }
        }

        /// <summary>Bytes for the phone: up to count of what the device has sent, 0 when nothing.</summary>
        public int Take(byte[] buffer, int offset, int count)
        {
            lock (toPhone)
            {
                int n = Math.Min(count, toPhone.Count);
                toPhone.CopyTo(0, buffer, offset, n);
                toPhone.RemoveRange(0, n);
                return n;
            }
        }

        public void DropUnread() { lock (toPhone) toPhone.Clear(); }

        /// <summary>A coin impulse on an input channel.</summary>
        public void Coin(int channel)
        {
            lock (toPhone)
            {
                Print($"moneta na kanale {channel}");
                Log($"Moneta na kanale {channel}");
            }
        }

        void OnFrame(byte[] f)
        {
            if (f.Length < 8) { toPhone.Add(NAK); return; }
            var b64 = f.AsSpan(0, f.Length - 8);
            uint crc;
            byte[] payload;
            try
            {
                crc = Convert.ToUInt32(Encoding.ASCII.GetString(f, f.Length - 8, 8), 16);
                payload = Convert.FromBase64String(Encoding.ASCII.GetString(b64));
            }
            catch (FormatException) { toPhone.Add(NAK); return; }
            if (crc != Crc32.HashToUInt32(b64)) { toPhone.Add(NAK); return; }
            toPhone.Add(ACK);
            Handle(Text.GetString(payload).Split('\x1C'));
        }

        void Handle(string[] f)
        {
            string cmd = f[0];
            string Field(int i) => i < f.Length ? f[i] : "";
            Log("Komenda " + cmd + (cmd == "SET" ? " " + Field(1) + "/" + Field(2) : ""));
            switch (cmd)
            {
                case "SET": Config[(Field(1), Field(2))] = Field(3); break;
                case "GETALL": foreach (var c in Config.ToList()) Send("SET", c.Key.Group, c.Key.Name, c.Value); break;
                case "APPLY": Print($"konfiguracja zastosowana ({Config.Count} ustawień)"); break;
                case "REBOOT":
                    Print("restart");
                    Linked = Logging = ServiceMode = false;
                    toPhone.Clear();
                    bootedAt = DateTime.Now.AddSeconds(5);
                    break;
                case "IDENTIFY": Print($"wyświetlacz: {Name} {Mac} eth0 {Stored("address", "-")} wlan0 {Stored("waddress", "-")}"); break;
                case "CFGCLEAR": Config.Clear(); Print("konfiguracja usunięta"); break;
                case "ENABLELOG": Logging = true; Print("tryb diagnostyczny włączony"); break;
                case "DISABLELOG": Logging = false; Print("tryb diagnostyczny wyłączony"); break;
                case "RCPHOLD": ServiceMode = true; Print("tryb serwisowy włączony"); break;
                case "RCPRESUME": ServiceMode = false; Print("tryb serwisowy wyłączony"); break;
                case "FISCREP":
                    Print("drukarka: RAPORT FISKALNY nr unikatowy " + (Fiscal[7] == "" ? "brak" : Fiscal[7]) + ", data " + Fiscal[8]
                        + ", stawki " + string.Join(" ", Fiscal.Take(7).Select((r, i) => (char)('A' + i) + "=" + r)));
                    break;
                case "GETINFO": Send(new[] { "GETINFO" }.Concat(Fiscal).ToArray()); break;
                case "GETIP": Send("GETIP", Stored("address", ""), Stored("waddress", "")); break;
                case "COMMTEST": Print("test komunikacji z repozytorium przez " + Stored("internet_iface", "eth0")); break;
                case "RTCSYNC": Print("synchronizacja zegara z serwerem czasu " + Stored("customTimeServer1", "domyślnym")); break;
            }
        }

        // A stored value by its name (names are unique across groups), or the device's own when none is stored.
        string Stored(string name, string none) => Config.FirstOrDefault(c => c.Key.Name == name).Value is string v && v != "" ? v : none;

        void Log(string text)
        {
            if (Logging) Send("LOG", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), text);
        }

        void Send(params string[] fields)
        {
            if (!Linked) return;
            var b64 = Encoding.ASCII.GetBytes(Convert.ToBase64String(Text.GetBytes(string.Join("\x1C", fields))));
            toPhone.Add(STX);
            toPhone.AddRange(b64);
            toPhone.AddRange(Encoding.ASCII.GetBytes(Crc32.HashToUInt32(b64).ToString("X8")));
            toPhone.Add(EOT);
        }

        void Print(string text) => output.WriteLine($"{Name}: {text}");
    }
}
