// Stands for the phone's Bluetooth (Droid's Bluetooth: the adapter, the paired devices, the RFCOMM link); each
// paired device is an Sdf3Device stand-in, in reach or not.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SDF3Konfigurator.Models;

namespace SDF3Konfigurator.Host
{
    public class Bluetooth : IBluetooth
    {
        readonly IReadOnlyList<Sdf3Device> paired;
        readonly TextWriter output;
        Sdf3Device linked;

        public event EventHandler DeviceConnected;
        public event EventHandler DeviceDisconnected;

        public Bluetooth(IReadOnlyList<Sdf3Device> paired, TextWriter output)
        {
            this.paired = paired; this.output = output;
        }

        public void init() { }

        public ObservableCollection<PairedBtItem> GetScannedDevices() =>
            new ObservableCollection<PairedBtItem>(paired.Select(d => new PairedBtItem { name = d.Name, mac = d.Mac }));

        public void ShowSystemConfig() => output.WriteLine("Bluetooth: otwarto systemowy ekran parowania urządzeń");

        public Task<bool> Connect(PairedBtItem item)
        {
            var device = paired.FirstOrDefault(d => d.Mac == item?.mac);
            if (device == null || !device.Reachable) return Task.FromResult(false);
            linked?.Unlink();
            linked = device;
            device.Link();
            DeviceConnected?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(true);
        }

        public void Disconnect()
        {
            var device = Interlocked.Exchange(ref linked, null);
            if (device == null) return;
            device.Unlink();
            DeviceDisconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The device at the other end of the link, or null.</summary>
        public Sdf3Device Linked => linked is Sdf3Device d && d.Linked ? d : null;

        public bool isConnected() => Linked != null;

        // The adapter is on, as on a phone whose user has switched Bluetooth on.
        public bool EnableBluetooth() => true;

        public bool IsEnabledBluetooth() => true;

        public void Clear() => Linked?.DropUnread();

        public int Write(byte[] data, int offset, int count)
        {
            var device = Linked;
            if (device == null) return 0;
            device.Receive(data, offset, count);
            return count;
        }

        // As Droid's Read: never waits; a link the device dropped is reported here.
        public int Read(byte[] data, int offset, int count)
        {
            var device = Linked;
            if (device != null) return device.Take(data, offset, count);
            Disconnect();
            return 0;
        }
    }
}
