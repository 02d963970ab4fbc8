/*
 * Holds the app-wide state shared by all screens: the Bluetooth link, the database connection, the
 * current profile and the single protocol instance, all as static fields. init wires the protocol
 * to three callbacks: outgoing frames go through ProtocolSendDataCallback, and decoded packets go
 * through OnPacket to whoever subscribed to packetRecived. Incoming bytes come from TryReadBt,
 * which the 500 ms timer handler also calls. In export mode, outgoing frames are written into a
 * MemoryStream instead of over Bluetooth, and GetExportedData returns that buffer.
 */
using Newtonsoft.Json.Linq;
using SDF3Konfigurator.Models;
using SQLite;
using System;
using System.IO;
using System.Text;
using System.Timers;

namespace SDF3Konfigurator
{
    public static class Globals
    {
        public static AppConfig appConfig;
        public static IBluetooth bluetooth;
        public static SQLiteAsyncConnection dbConnection;
        public static PairedBtItem currentBt;
        public static Profile profile;
        public static ClassSDF3ConfProt protocol;
        public static bool wasBtConnected;
        public static IProgressDlg progressDlg;

        public static bool isExportMode;
        public static MemoryStream exportStream;
        /// <summary>
        /// Only the timer field guards init, so the timer, ApiClient and protocol are each created
        /// once per process.
        /// </summary>
        private static Timer timer;
        /// <summary>
        /// Running byte count since the last ClearBtCounters call; it is only used for logging.
        /// </summary>
        private static int totalread;
        public static ApiClient api;



        public static void init()
        {
            // A repeated call returns here, keeping the existing protocol and any state it holds.
            if (timer != null) return;
                    
            timer = new Timer();

            api = new ApiClient();

            timer.Interval = 500;
            timer.Elapsed += Timer_Elapsed;

            protocol = new ClassSDF3ConfProt(ProtocolSendDataCallback, OnPacket, OnControl);
        }

        public static void ClearBtCounters()
        {
            totalread = 0;
        }

        /// <summary>
        /// Returns the number of bytes read, and 0 when there is no Bluetooth object. Any positive
        /// count is handed to the protocol parser, which may raise OnPacket.
        /// </summary>
        public static int TryReadBt()
        {
            byte[] data = new byte[1024 * 100];
            if (bluetooth == null) return 0;

            int len = bluetooth.Read(data, 0, data.Length);
            Console.WriteLine("TryReadBt" + len);
            if (len > 0)
            {
                protocol.onData(data, len);
                totalread += len;
                Console.WriteLine("Len: " + len + " Total:" + totalread);
            }

            return len;
        }

        static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            TryReadBt();
        }

        /// <summary>
        /// Returns how many bytes went out. Without export mode, a missing or disconnected link
        /// gives 0 and nothing is written.
        /// </summary>
        public static int ProtocolSendDataCallback(byte[] data)
        {
            if (!isExportMode) {
                if (bluetooth == null) return 0;
                if (!bluetooth.isConnected()) return 0;
            }


            
            int len, sent = 0;
            // A Bluetooth write can be partial: for 300 bytes it may return 200, and the next pass
            // writes the remaining 100 starting at offset 200, with a 10 ms pause between passes.
            // The loop stops early if the link drops, so the result can be less than data.Length.
            do
            {
                if (!isExportMode) len = bluetooth.Write(data, sent, data.Length - sent);
                else
                {
                    // The whole frame is appended in one pass, so sent equals data.Length after
                    // the first iteration. The loop condition then ends before it ever calls
                    // bluetooth.isConnected().
                    exportStream.Write(data, 0, data.Length);
                    len = data.Length;
                }
                sent += len;

                if (sent != data.Length)
                {
                    Console.WriteLine("ERROR write data:" + data.Length + " write:" + len + "retry...");
                    System.Threading.Tasks.Task.Delay(10).Wait();
                }
            } while (sent < data.Length && bluetooth.isConnected());

            return sent;
        }

        /// <summary>
        /// Forwards each decoded packet to every current subscriber and always reports it as
        /// handled.
        /// </summary>
        public static bool OnPacket(byte[] data)
        {
            if (packetRecived != null)
            {
                packetRecived(data);
            }

            return true;
        }

        public static int OnControl(ClassSDF3ConfProt.ControlType controlType)
        {
            return 0;
        }

        /// <summary>
        /// The returned value is the payload length, not the number of bytes the protocol actually
        /// sent. When clear is true, Bluetooth.Clear runs before sending, but only outside export
        /// mode.
        /// </summary>
        public static int SendArray(byte[] data, bool clear)
        {
            if (!isExportMode) {
                if (bluetooth == null) return 0;
                if (!bluetooth.isConnected()) return 0;
                if (clear) bluetooth.Clear();
            }


            if (protocol == null) return 0;

            protocol.SendPacket(data);

            return data.Length;
        }

        /// <summary>
        /// Unlike SendArray, this always needs a live Bluetooth link, even in export mode, and it
        /// always clears before sending.
        /// </summary>
        public static int SendString(string data)
        {
            if (bluetooth == null) return 0;
            if (!bluetooth.isConnected()) return 0;
            if (protocol == null) return 0;
            bluetooth.Clear();
            // Code page 1250 is a single-byte encoding, so the returned character count matches
            // the payload byte count.
            byte[] d = Encoding.GetEncoding(1250).GetBytes(data);
            protocol.SendPacket(d);

            return data.Length;
        }

        public static event ClassSDF3ConfProt.OnPacket packetRecived;

        /// <summary>
        /// Removes every subscriber one at a time, leaving the event null.
        /// </summary>
        public static void ClearPacketRecived()
        {
            if (packetRecived == null) return;
            foreach (Delegate d in packetRecived.GetInvocationList())
            {
                packetRecived -= (ClassSDF3ConfProt.OnPacket)d;
            }
        }

        public static void SetExportMode(bool mode)
        {
            if(mode)
            {
                // Starting export mode always discards any earlier export buffer.
                exportStream = new MemoryStream();
                isExportMode = mode;
                return;
            }

            isExportMode = mode;
            exportStream = null;
        }

        /// <summary>
        /// Returns a copy of everything written since export mode was switched on, read from the
        /// start of the stream, or null when export mode is off.
        /// </summary>
        public static byte[] GetExportedData()
        {
            if (isExportMode) {
                byte[] data = new byte[exportStream.Length];
                exportStream.Seek(0, SeekOrigin.Begin);
                exportStream.Read(data,0,(int)exportStream.Length);
                return data;
            }

            return null;
        }
    }
}
