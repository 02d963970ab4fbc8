/*
 * Platform contract for the Bluetooth link to a device: listing paired devices, connecting and
 * disconnecting with matching events, and raw byte I/O where Write and Read return the number of
 * bytes moved.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace SDF3Konfigurator.Models
{
    public interface IBluetooth
    {
        event EventHandler DeviceConnected;
        event EventHandler DeviceDisconnected;

        void init();
        ObservableCollection<PairedBtItem> GetScannedDevices();
        void ShowSystemConfig();
        Task<bool> Connect(PairedBtItem item);
        void Disconnect();
        bool isConnected();
        bool EnableBluetooth();
        bool IsEnabledBluetooth();
        void Clear();
        int Write(byte[] data, int offset, int count);
        int Read(byte[] data, int offset, int count);
    }
}
