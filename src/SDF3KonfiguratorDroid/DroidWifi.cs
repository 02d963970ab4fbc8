/*
 * Provides the Android side of the app's Wi-Fi and location checks. It tests whether the GPS
 * provider is on, opens the location settings, and lists nearby networks by registering a
 * short-lived receiver that collects scan results until they arrive or a 20-second timer releases
 * the wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.Widget;
using SDF3Konfigurator.Models;
using Android.OS;
using Android.Locations;
using Xamarin.Forms;
using System.Threading;
using Android.Graphics;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Util;

[assembly: Xamarin.Forms.Dependency(typeof(SDF3Konfigurator.Droid.Wifi))]
namespace SDF3Konfigurator.Droid
{
    public class Wifi : IWifi
    {
        private Context context;

        public Wifi()
        {
            context = Android.App.Application.Context;
        }

        public bool IsLocationServiceEnabled()
        {
            LocationManager locMgr = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);

            // Only the GPS provider is checked, so network-only location counts as disabled.
            return locMgr.IsProviderEnabled(LocationManager.GpsProvider);
        }

        public bool OpenDeviceLocationSettingsPage()
        {
            Intent intent = new Intent("android.settings.LOCATION_SOURCE_SETTINGS");
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);

            return true;
        }

        /// <summary>
        /// Without an await, this and EnableLocation run synchronously and return completed tasks.
        /// </summary>
        public async Task<Boolean> CheckLocationServiceStatus()
        {
            return IsLocationServiceEnabled();
        }

        public async Task<Boolean> EnableLocation()
        {
            return OpenDeviceLocationSettingsPage();
        }

        /// <summary>
        /// Returns SSIDs labelled with their band, or an empty list when the timeout fires before
        /// any results arrive.
        /// </summary>
        public async Task<IEnumerable<string>> GetAvalibleNetworksAsync()
        {
            IEnumerable<string> availableNetworks = null;
            WifiManager wifi = (WifiManager)context.GetSystemService(Context.WifiService);

            WifiReceiver wifiReceiver = new WifiReceiver(wifi);
            // The scan blocks on an AutoResetEvent, so it runs on a thread-pool thread instead of
            // the caller's thread. The receiver is registered before the scan starts so results
            // can't be missed, and it is unregistered once the wait ends.
            await Task.Run(() =>
            {
                context.RegisterReceiver(wifiReceiver, new IntentFilter(Android.Net.Wifi.WifiManager.ScanResultsAvailableAction));
                availableNetworks = wifiReceiver.Scan();
                context.UnregisterReceiver(wifiReceiver);
            });

            return availableNetworks;
        }


        /// <summary>
        /// Created per scan and registered only at runtime; the parameterless constructor leaves
        /// the manager and list unset.
        /// </summary>
        [BroadcastReceiver(Enabled = true, Exported = false)]
        private class WifiReceiver : BroadcastReceiver
        {
            private WifiManager wifi;
            private List<string> wifiNetworks;
            /// <summary>
            /// Released by OnReceive or by the timer, whichever comes first, and that ends Scan's
            /// wait.
            /// </summary>
            private AutoResetEvent receiverARE;
            private Timer tmr;

            private const int TIMEOUT_MILLIS = 20000;

            public WifiReceiver()
            {
            }

            /// <summary>
            /// Сreates a WifiReceiver object for a specific WifiManager object
            /// </summary>
            public WifiReceiver(WifiManager wifi)
            {
                this.wifi = wifi;
                wifiNetworks = new List<string>();
                receiverARE = new AutoResetEvent(false);
            }

            /// <summary>
            /// Returns a list of available Wi-Fi networks.
            /// </summary>
            public IEnumerable<string> Scan()
            {
                // One-shot timer: it fires once after 20 seconds and doesn't repeat.
                tmr = new Timer(Timeout, null, TIMEOUT_MILLIS, System.Threading.Timeout.Infinite);
                wifi.StartScan();
                receiverARE.WaitOne();
                return wifiNetworks;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // Adds every non-empty SSID from the latest scan results each time a broadcast
                // arrives.
                IList<ScanResult> lstScanRes = wifi.ScanResults;
                foreach (ScanResult scanRes in lstScanRes)
                {
                    if (scanRes.Ssid != "")
                    {
                        // Integer division of the MHz value picks the band label: 2437 / 1000 = 2
                        // gives "2,4GHz", while 5180 / 1000 = 5, or any other result, gives
                        // "5GHz".
                        if (scanRes.Frequency / 1000 == 2) // MHz => GHz
                        {
                            wifiNetworks.Add(scanRes.Ssid + "\t\t- 2,4GHz");
                        }
                        else
                        {
                            wifiNetworks.Add(scanRes.Ssid + "\t\t- 5GHz");
                        }
                    }
                }
                receiverARE.Set();
            }

            // if by some reason scanning finishes without receiver getting intent this method will be called after 
            // some time elapses to prevent Scan from waiting for intents infinitely
            private void Timeout(object sender)
            {
                receiverARE.Set();
            }
        }
    }
}
