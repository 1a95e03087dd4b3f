/*
 * Wraps the Android WifiManager for shared code. It reports and switches WiFi, opens the system
 * WiFi settings and runs network scans. A scan starts on a background thread, and a nested
 * broadcast receiver, registered on the first scan, turns the platform's scan results into
 * WifiInformation items. These items are published through MessagingCenter under
 * "WifiNetworksMessage", which is the only way callers receive them. The failure paths also
 * publish a message, usually with no networks, so subscribers still hear back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Net.Wifi;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Model;
using Xamarin.Forms;
using Log = MobileControls.Common.Utils.Logger;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.WifiNetworkReceiver))]
namespace TorreVia.Droid.DependancyObjects
{
    public class WifiNetworkReceiver : TorreVia.Common.DependancyService.IWifiNetworkReceiver
    {
        private WifiReceiver _wifiReceiver;
        /// <summary>
        /// This field is static and is read when the class is first used, so MainActivity.Instance
        /// must already exist by then. The nested receiver reads it as well.
        /// </summary>
        private static readonly WifiManager _wifiManager = (WifiManager)MainActivity.Instance.GetSystemService(Context.WifiService);

        public bool IsWiFiSwitchedOn()
        {
            bool isEnabled = false;
            try
            {
                Log.LogEvent("Checking if WiFi is Enabled: " + isEnabled, nameof(IsWiFiSwitchedOn));
                isEnabled = _wifiManager.IsWifiEnabled;
                Log.LogEvent("Is WiFi Enabled: " + isEnabled, nameof(IsWiFiSwitchedOn));
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
            }
            // Returns false when reading the state throws, the same result as WiFi being off.
            return isEnabled;

        }

        public void TurnOnWiFi()
        {
            try
            {
                Log.LogEvent("Trying to turn on WiFi", nameof(TurnOnWiFi));
                // The boolean that SetWifiEnabled returns is not used, and exceptions are only
                // logged, so callers get no result from this call.
                _wifiManager.SetWifiEnabled(true);
                Log.LogEvent("Finished trying to turn on WiFi", nameof(TurnOnWiFi));
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
            }
        }

        /// <summary>
        /// Returns true once StartActivity returns without throwing. Any exception gives false and
        /// is not logged.
        /// </summary>
        public bool OpenWiFiSettings()
        {
            try
            {
                Log.LogEvent("Trying to open WiFi settings", nameof(OpenWiFiSettings));
                Android.Content.Intent intent = new Android.Content.Intent(Android.Provider.Settings.ActionWifiSettings);
                MainActivity activity = MainActivity.Instance;
                activity.StartActivity(intent);
                Log.LogEvent("Finished trying to open WiFi settings", nameof(OpenWiFiSettings));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True means only that WiFi was on and the scan thread was started, and the networks
        /// arrive later through MessagingCenter. False means WiFi was off or setup threw, and an
        /// empty message has already been sent.
        /// </summary>
        public bool StartWifiNetworkScan()
        {
            try
            {
                if (_wifiManager.IsWifiEnabled)
                {
                    // Registration and StartScan run off the calling thread, so their exceptions
                    // are caught inside the thread and never reach the outer catch.
                    var thread = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            
                            // The receiver is created and registered once for each
                            // WifiNetworkReceiver instance, and later scans reuse it.
                            if (_wifiReceiver == null)
                            {
                                _wifiReceiver = new WifiReceiver();
                                MainActivity.Instance.RegisterReceiver(_wifiReceiver, new IntentFilter(WifiManager.ActionScanResultsAvailable));
                            }

                            Log.LogEvent("Starting network scan", nameof(StartWifiNetworkScan));
                            bool success = _wifiManager.StartScan();
                            if (!success)
                            {
                                // When StartScan refuses, no broadcast is expected, so ScanFailure
                                // publishes whatever results WifiManager already holds.
                                _wifiReceiver.ScanFailure();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Publishes a message here so subscribers are not left waiting when
                            // the scan could not start.
                            SendEmptyList();
                            Log.LogEvent("Error starting network scan: " + ex.Message, nameof(StartWifiNetworkScan));
                            Log.LogException(ex);
                        }
                    });
                    thread.Start();
                }
                else
                {
                    SendEmptyList();
                    return false;
                }
            }
            catch (Exception ex)
            {
                SendEmptyList();
                Log.LogException(ex);
                Log.LogEvent("Error starting network scan: " + ex.Message, nameof(StartWifiNetworkScan));
                return false;
            }

            return true;
        }
        /// <summary>
        /// Sends a WifiNetworksMessage without setting WifiNetworks, for the cases where no scan
        /// results can be produced.
        /// </summary>
        static void SendEmptyList()
        {
            MessagingCenter.Send(new WifiNetworksMessage(), "WifiNetworksMessage");
        }

        /// <summary>
        /// Registered for ScanResultsAvailable broadcasts, and each broadcast it handles leads to a
        /// WifiNetworksMessage.
        /// </summary>
        public class WifiReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                try
                {
                    // ExtraResultsUpdated is false when the scan brought no fresh results, and a
                    // missing extra also reads as false.
                    bool success = intent.GetBooleanExtra(WifiManager.ExtraResultsUpdated, false);
                    if (success)
                    {
                        ScanSuccess();
                    }
                    else
                    {
                        ScanFailure();
                    }
                }
                catch (Exception ex)
                {
                    // If handling the results throws, an empty list is published instead.
                    SendResultsToForms(new List<ScanResult>());
                    Log.LogException(ex);
                    Log.LogEvent("Error getting network scan results: " + ex.Message, nameof(OnReceive));
                }
            }

            /// <summary>
            /// This method is public so the scanning thread can call it when StartScan fails. Like
            /// ScanSuccess, it publishes WifiManager's current ScanResults, which may come from an
            /// earlier scan.
            /// </summary>
            public void ScanFailure()
            {
                Log.LogEvent("Scan failure", nameof(ScanFailure));
                var results = _wifiManager.ScanResults;
                SendResultsToForms(results);
            }

            void ScanSuccess()
            {
                Log.LogEvent("Scan Success", nameof(ScanFailure));
                var results = _wifiManager.ScanResults;
                SendResultsToForms(results);
            }

            /// <summary>
            /// The list keeps one entry for each SSID and WifiFrequency pair. If anything throws
            /// partway through, the entries built so far are still sent, because the Send call
            /// comes after the catch.
            /// </summary>
            void SendResultsToForms(IList<ScanResult> scanwifinetworks)
            {
                List<WifiInformation> wifinetworks = new List<WifiInformation>();
                try
                {
                    var wifiinfo = _wifiManager.ConnectionInfo;
                    foreach (ScanResult wifinetwork in scanwifinetworks)
                    {
                        // IsConnected compares the connected SSID, with its surrounding quotes
                        // removed, to the scanned SSID, ignoring case. For example, "\"Office\""
                        // and "office" both become office and match.
                        WifiInformation wifiinformation = new WifiInformation()
                        {
                            WifiSsid = wifinetwork.Ssid,
                            Frequency = wifinetwork.Frequency,
                            SignalStrength = wifinetwork.Level,
                            IsConnected = wifiinfo.SSID.Trim().Trim('"').ToLower() == wifinetwork.Ssid.Trim().ToLower()
                        };

                        // Entries with a null or empty SSID are dropped.
                        if (!string.IsNullOrEmpty(wifiinformation.WifiSsid))
                        {
                            // Several access points sharing one SSID and frequency make a single
                            // entry, and the first one seen is kept, along with its signal level.
                            bool exists = wifinetworks.Any(x => x.WifiSsid == wifiinformation.WifiSsid && x.WifiFrequency == wifiinformation.WifiFrequency);
                            if (!exists)
                            {
                                wifinetworks.Add(wifiinformation);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    Log.LogException(ex);
                    Log.LogEvent("Error parsing network scan results: " + ex.Message, nameof(SendResultsToForms));
                }
                MessagingCenter.Send(new WifiNetworksMessage() { WifiNetworks = wifinetworks }, "WifiNetworksMessage");
            }
        }
    }
}
