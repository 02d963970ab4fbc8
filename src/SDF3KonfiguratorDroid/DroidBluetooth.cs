/*
 * Implements the app's Bluetooth service on Android: one object both serves the IBluetooth calls
 * and listens for system Bluetooth broadcasts. After init registers it for discovery, pairing and
 * ACL intents, StartScan triggers discovery and OnReceive collects devices whose names begin with
 * "SDF3" into pairedDevices (shown to the UI) and scannedDevices (used by Pair). Connect calls
 * ConnectEx to find the bonded device and create an RFCOMM socket plus a character reader, then
 * connects the socket and sets is_connected. Read and Write then move data over that socket, and
 * an ACL-disconnect broadcast, Disconnect or isConnected clears the connected state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AndroidHUD;
using SDF3Konfigurator.Models;
using Acr.UserDialogs;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Java.Lang.Reflect;
using Java.Util;
using Java.IO;

[assembly: Xamarin.Forms.Dependency(typeof(SDF3Konfigurator.Droid.Bluetooth))]
namespace SDF3Konfigurator.Droid
{
    /// <summary>
    /// The manifest entry with priority 1000 lets this receiver get the ordered pairing-request
    /// broadcast ahead of lower-priority receivers, which is what allows OnReceive to abort it.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new [] {"android.bluetooth.device.action.PAIRING_REQUEST"}, Priority = 1000)]
    public class Bluetooth : BroadcastReceiver, IBluetooth
    {
        // Native device objects found by discovery; Pair looks devices up here by MAC, and
        // Disconnect empties it.
        private List<BluetoothDevice> scannedDevices = new List<BluetoothDevice>();
        private Context _context;
        private BluetoothAdapter btAdapter;
        // Collection handed to the UI: GetScannedDevices replaces it with bonded devices,
        // discovery appends to it and StopScan clears it. Because GetScannedDevices creates a new
        // instance, a collection returned earlier no longer receives discovery additions.
        private ObservableCollection<PairedBtItem> pairedDevices;

        private BluetoothSocket socket;
        // Character reader over the socket's input stream, created in ConnectEx and used by Read
        // and Clear.
        private Java.IO.BufferedReader reader;
        // Set only after Connect's ConnectAsync finishes; Disconnect, the ACL-disconnected
        // broadcast and isConnected clear it.
        private Boolean is_connected = false;
        private Boolean stopScan = false;

        // 0/1 flags: while one is 1, a further Write or Read returns 0 without touching the
        // stream. ConnectEx resets both to 0.
        private int pendingWrite = 0;
        private int pendingRead = 0;

        public event EventHandler DeviceConnected;
        public event EventHandler DeviceDisconnected;

        public Bluetooth()
        {
            // DefaultAdapter is null on hardware without Bluetooth, which is why the adapter
            // methods below check btAdapter for null.
            btAdapter = BluetoothAdapter.DefaultAdapter;
            pairedDevices = new ObservableCollection<PairedBtItem>();
        }

        // Must run before StartScan, so that discovery results reach OnReceive. It must also run
        // before ShowSystemConfig, which uses the _context stored here.
        public void init()
        {
            _context = Android.App.Application.Context;
            _context.RegisterReceiver(this, new IntentFilter(BluetoothDevice.ActionFound));
            _context.RegisterReceiver(this, new IntentFilter(BluetoothAdapter.ActionDiscoveryStarted));
            _context.RegisterReceiver(this, new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished));
            _context.RegisterReceiver(this, new IntentFilter(BluetoothDevice.ActionPairingRequest));
            _context.RegisterReceiver(this, new IntentFilter(BluetoothDevice.ActionAclConnected));
            _context.RegisterReceiver(this, new IntentFilter(BluetoothDevice.ActionAclDisconnectRequested));
            _context.RegisterReceiver(this, new IntentFilter(BluetoothDevice.ActionAclDisconnected));
        }

        public void free()
        {
            _context = Android.App.Application.Context;
            // One UnregisterReceiver call removes every filter this receiver registered in init.
            _context.UnregisterReceiver(this);
        }

        public ObservableCollection<PairedBtItem> GetScannedDevices()
        {
            // Despite the method name, this lists bonded devices, not discovery results, in a
            // fresh collection.
            pairedDevices = new ObservableCollection<PairedBtItem>();
            foreach (BluetoothDevice device in btAdapter.BondedDevices)
            {
                PairedBtItem item = new PairedBtItem();
                item.name = device.Name;
                item.mac = device.Address;
                pairedDevices.Add(item);
            }
            return pairedDevices;
        }

        public void ShowSystemConfig()
        {
            Intent intentOpenBluetoothSettings = new Intent();
            intentOpenBluetoothSettings.SetAction(Android.Provider.Settings.ActionBluetoothSettings);
            intentOpenBluetoothSettings.AddFlags(ActivityFlags.NewTask);
            _context.StartActivity(intentOpenBluetoothSettings);
        }

        public void UnpairDevice(PairedBtItem item)
        {
            BluetoothDevice device = btAdapter.GetRemoteDevice(item.mac);
            // removeBond is a hidden BluetoothDevice method, so it is called through Java
            // reflection.
            Method m = device.Class.GetMethod("removeBond", null);
            m.Invoke(device, null);
        }

        // Polls the bond state once per second and gives up when cnt reaches 11, about 11 seconds.
        // It returns the same way whether or not bonding finished.
        public async Task WaitToBonded(PairedBtItem item)
        {
            int cnt = 0;
            BluetoothDevice device = btAdapter.GetRemoteDevice(item.mac);
            while(device.BondState != Bond.Bonded)
            {
                await Task.Delay(1000);
                cnt++;
                if (cnt > 10) break;
            }
        }

        // Does nothing when the adapter is missing (after showing an alert), switched off or
        // already discovering. Results arrive later, one broadcast per device, in OnReceive.
        public void StartScan()
        {
            if (!IsBTAdapterAvalible()) {
                return;
            }
            stopScan = false;
            if (!btAdapter.IsEnabled) {
                return;
            }
            if (btAdapter.IsDiscovering) {
                return;
            }
            btAdapter.StartDiscovery();
        }

        public void StopScan()
        {
            if (!IsBTAdapterAvalible()) {
                return;
            }
            stopScan = true;
            if (btAdapter.IsDiscovering) {
                btAdapter.CancelDiscovery();
            }
            // Empties the list the UI shows; scannedDevices keeps its entries, so Pair can still
            // find a device.
            pairedDevices.Clear();
        }

        public void Pair(PairedBtItem item)
        {
            // Only devices reported by discovery since the last Disconnect are in scannedDevices.
            // CreateBond only starts bonding; WaitToBonded can poll for the result.
            BluetoothDevice device = scannedDevices.Find(x => x.Address == item.mac);
            device.CreateBond();
        }

        public void Disconnect()
        {
            // The flag is cleared before the null check, so isConnected reports false even when no
            // socket exists. scannedDevices is only cleared when a socket was present.
            is_connected = false;
            if (socket == null) return;
            if (socket.IsConnected) {
                socket.Close();
            }
            socket = null;
            scannedDevices.Clear();
        }

        public async Task<Boolean> Connect(PairedBtItem item)
        {
            // Whether connecting can go on is decided by whether ConnectEx left a socket, and
            // ConnectAsync's exceptions reach the caller.
            Boolean success = await ConnectEx(item);
            if (socket == null) {
                return false;
            }
            await socket.ConnectAsync();

            is_connected = true;
            if(DeviceConnected != null)
            {
                DeviceConnected(this, EventArgs.Empty);
            }
            System.Console.WriteLine("-------CONNECTED------");
            return true;
        }

        public Boolean isConnected()
        {
            // Corrects a stale flag: a missing socket, or one that no longer reports a connection,
            // forces is_connected to false.
            if (socket == null || socket.IsConnected != true) {
                is_connected = false;
            }
            return is_connected;
        }

        // Only works for a device that is already bonded. FetchUuidsWithSdp returns false when the
        // service query can't start, and GetUuids returns the UUIDs the device has cached.
        public async Task<Boolean> ConnectEx(PairedBtItem item)
        {
            ParcelUuid[] uuids = null;
            pendingRead = 0;
            pendingWrite = 0;

            BluetoothDevice device = null;
            foreach (BluetoothDevice bd in btAdapter.BondedDevices) {
                if (item.mac == bd.Address) {
                    device = bd;
                    break;
                }
            }
            if (device == null) return false;

            if (device.BondState != Bond.Bonded || device.FetchUuidsWithSdp() == false) {
                System.Console.WriteLine("Connect not possible.");
                return false;
            }

            uuids = device.GetUuids();
            if (uuids == null || uuids.Count() <= 0) {
                System.Console.WriteLine("Connect not possible.");
                return false;
            }

            try {
                // Each advertised UUID is compared with this Serial Port Profile UUID; a match
                // gets an RFCOMM socket, and its reader is built on the input stream before the
                // socket connects.
                ParcelUuid sppUuid = ParcelUuid.FromString("00001101-0000-1000-8000-00805f9b34fb");
                foreach (var uuid in uuids) {
                    if (uuid.Equals(sppUuid)) {
                        socket = device.CreateRfcommSocketToServiceRecord(uuid.Uuid);
                        reader = new Java.IO.BufferedReader(new Java.IO.InputStreamReader(socket.InputStream));
                    }
                }
            } catch (Exception ex) {
                System.Console.WriteLine("ex: " + ex.Message);
            }
            return true;
        }

        // Acts only on found, pairing-request and ACL-disconnected actions; the other registered
        // actions are only logged.
        public override void OnReceive(Context context, Intent intent)
        {
            String action = intent.Action;
            System.Console.WriteLine("OnReceive:" + action);

            //find SDF3-XXXX devices
            if (action == BluetoothDevice.ActionFound)
            {
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                // Keeps only names starting with "SDF3"; null names and names shorter than four
                // characters are skipped.
                if (device.Name == null || device.Name.Length < 4 || device.Name.Substring(0, 4).CompareTo("SDF3") != 0) {
                    return;
                }
                PairedBtItem item = new PairedBtItem();
                item.name = device.Name;
                item.mac = device.Address;
                bool exist = false;
                // Discovery can report the same device several times, so the MAC check keeps each
                // device once in both lists.
                foreach (PairedBtItem i1 in pairedDevices) {
                    if (i1.mac == device.Address) {
                        exist = true;
                    }
                }
                if (exist) return;
                pairedDevices.Add(item);
                scannedDevices.Add(device);
            }

            //pairing request
            else if (action == BluetoothDevice.ActionPairingRequest)
            {
                // On SDK 25 and lower, the ordered broadcast is aborted so the system pairing
                // dialog doesn't appear, and the PIN is set from the pairing-key extra. A key of
                // 1234 becomes the bytes of "1234"; a missing extra gives "0".
                if ((int)Build.VERSION.SdkInt <= 25) { //check if android version too high or was the fix applied
                    //abort standard android popup and standard pairing
                    InvokeAbortBroadcast();
                    BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                    int pin = intent.GetIntExtra(BluetoothDevice.ExtraPairingKey, 0);
                    TrySetPin(device, pin.ToString());
                }
            }
            // Bluetooth is disconnecting
            else if (action == BluetoothDevice.ActionAclDisconnected)
            {
                // The socket is closed and dropped only while it still reports a connection.
                is_connected = false;
                if (socket != null) {
                    if (socket.IsConnected) {
                        socket.Close();
                        socket = null;
                    }
                }
            }
        }

        // Returns false instead of throwing when SetPin raises an exception.
        private static bool TrySetPin(BluetoothDevice device, string pin)
        {
            try
            {
                return device.SetPin(System.Text.Encoding.UTF8.GetBytes(pin));
            }
            catch
            {
                return false;
            }
        }

        // Returns true when Bluetooth is already on; otherwise it returns Enable's result, which
        // shows that switching on has begun, not that it has finished.
        public bool EnableBluetooth()
        {
            if (btAdapter != null)
            {
                if (btAdapter.IsEnabled)
                {
                    return true;
                }
                else
                {
                    return btAdapter.Enable();
                } 
            }
            return false;
        }

        // Mirror of EnableBluetooth: true if already off, otherwise Disable's result.
        public bool DisableBloetooth()
        {
            if (btAdapter != null)
            {
                if (!btAdapter.IsEnabled)
                {
                    return true;
                }
                else
                {
                    return btAdapter.Disable();
                }
            }
            return false;
        }

        public bool IsEnabledBluetooth()
        {
            if(btAdapter != null)
            {
                return btAdapter.IsEnabled;
            }
            else
            {
                return false;
            }
        }

        // Drains input that has not been read, blocking the calling thread: it waits 100 ms, then
        // reads 128-character chunks while the reader reports Ready. After a short chunk it pauses
        // one second before checking again, so data still arriving is also discarded.
        public void Clear()
        {
            if(!IsBTConnected()) return;
            if(socket == null) return;
            if(!socket.IsConnected) return;
            System.Threading.Thread.Sleep(100);
            while (reader.Ready())
            {
                long count = 128;
                char[] SDF3Buffer = new char[count];
                if (reader.Read(SDF3Buffer, 0, (int)count) != count) {
                    System.Threading.Thread.Sleep(1000);
                    System.Console.WriteLine("Clear:" + count);
                    continue;
                }
            }
        }

        // Writes the whole segment in one call and returns count. It returns 0 during an
        // overlapping write, when not connected, or when there is no socket.
        public int Write(byte[] buffer, int offset, int count)
        {
            if(pendingWrite > 0) return 0;
            pendingWrite = 1;
            if(!IsBTConnected())
            {
                pendingWrite = 0;
                return 0;
            }
            if(socket == null) {
                pendingWrite = 0;
                return 0;
            }
            if(!socket.IsConnected) {
                pendingWrite = 0;
                return 0;
            }
            socket.OutputStream.Write(buffer, offset, count);
            pendingWrite = 0;
            return count;
        }

        // A non-blocking poll: it raises DeviceConnected or DeviceDisconnected on every call, then
        // returns 0 when no socket exists or nothing is ready.
        public int Read(byte[] buffer, int offset, int count)
        {
            if(pendingRead > 0) return 0;
            pendingRead = 1;

            if (IsBTConnected() && DeviceConnected != null)
            {
                DeviceConnected(this, EventArgs.Empty);
            }
            else if(!IsBTConnected() && DeviceDisconnected != null)
            {
                DeviceDisconnected(this, EventArgs.Empty);
            }
            else if(socket == null)
            {
                DeviceDisconnected?.Invoke(this, EventArgs.Empty);
            }

            if (socket == null)
            {
                pendingRead = 0;
                return 0;
            }

            int bytes = 0;
            if (reader.Ready())
            {
                // Reads at most count/2 characters and turns each into one ASCII byte, with
                // non-ASCII characters becoming '?'. With count 64, up to 32 chars give up to 32
                // bytes copied into buffer from offset, and the return value is that byte count.
                char[] SDF3_buffer = new char[count / 2];
                if (IsBTConnected())
                    bytes = reader.Read(SDF3_buffer, 0, SDF3_buffer.Length);
                else bytes = 0;

                if (bytes > 0) {
                    byte[] bb = System.Text.Encoding.ASCII.GetBytes(new string(SDF3_buffer, 0, bytes));
                    System.Array.Copy(bb, 0, buffer, offset, bb.Length);
                    bytes = bb.Length;
                }
            }
            pendingRead = 0;
            return bytes;
        }

        private Boolean IsBTConnected()
        {
            if(is_connected) return true;
            return false;
        }

        private bool IsBTAdapterAvalible()
        {
            if (btAdapter != null) {
                return true;
            }
            // The alert task is not awaited, so false is returned while the alert is still
            // showing.
            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Nie można kontynuować", "Moduł Bluetooth nie działa poprawnie.", "OK");
            return false;
        }
    }
}
