// Stands in for Android.Net (Uri), Android.Net.Wifi (the phone's Wi-Fi: on/off, the networks around it that
// the phone sets, the one it is connected to; a scan broadcasts SCAN_RESULTS), Android.Bluetooth (a bondable
// device), Android.Icu (calendar and time zones) and the framework's Android.Resource ids.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string value;
        Uri(string value) { this.value = value; }
        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));
        public string Scheme => value.IndexOf(':') is int i && i > 0 ? value.Substring(0, i) : null;
        public override string ToString() => value;
    }
}

namespace Android.Net.Wifi
{
    public class ScanResult : Java.Lang.Object
    {
        public string Ssid { get; set; }
        public int Frequency { get; set; }
        public int Level { get; set; }
    }

    public class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(string ssid) { SSID = ssid == null ? "<unknown ssid>" : "\"" + ssid + "\""; }
        /// <summary>Quoted, as Android gives it; "&lt;unknown ssid&gt;" when not connected.</summary>
        public string SSID { get; }
    }

    /// <summary>The phone's Wi-Fi: three networks around it (one on 5 GHz), connected to the first; the phone stand-in may change Networks and ConnectedSsid.</summary>
    public class WifiManager : Java.Lang.Object
    {
        public const string ActionScanResultsAvailable = "android.net.wifi.SCAN_RESULTS";
        public const string ExtraResultsUpdated = "resultsUpdated";

        readonly List<ScanResult> lastScan = new List<ScanResult>();

        public bool IsWifiEnabled { get; private set; } = true;
        public List<ScanResult> Networks { get; } = new List<ScanResult>
        {
            new ScanResult { Ssid = "TorreVia-Home", Frequency = 2437, Level = -48 },
            new ScanResult { Ssid = "TorreVia-Home-5G", Frequency = 5180, Level = -55 },
            new ScanResult { Ssid = "Neighbour", Frequency = 2412, Level = -80 },
        };
        public string ConnectedSsid { get; set; } = "TorreVia-Home";

        /// <summary>From Android 10 an app may no longer switch Wi-Fi: the call returns false and changes nothing.</summary>
        public bool SetWifiEnabled(bool enabled)
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 29) return false;
            IsWifiEnabled = enabled;
            return true;
        }

        /// <summary>The phone's own switch.</summary>
        public void SetEnabledByUser(bool enabled) => IsWifiEnabled = enabled;

        public bool StartScan()
        {
            if (!IsWifiEnabled) return false;
            lock (lastScan) { lastScan.Clear(); lastScan.AddRange(Networks); }
            Intents.Broadcast(new Intent(ActionScanResultsAvailable).PutExtra(ExtraResultsUpdated, true));
            return true;
        }

        public IList<ScanResult> ScanResults { get { lock (lastScan) return lastScan.ToList(); } }

        public WifiInfo ConnectionInfo => new WifiInfo(IsWifiEnabled ? ConnectedSsid : null);
    }
}

namespace Android.Locations
{
    /// <summary>The phone's location switch (on unless the phone turns it off).</summary>
    public class LocationManager : Java.Lang.Object
    {
        public bool IsLocationEnabled { get; set; } = true;
    }
}

namespace Android.Bluetooth
{
    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }

    /// <summary>A remote Bluetooth device; pairing with it takes a moment (Bonding) and then succeeds unless
    /// the phone's PairingAccepted says no.</summary>
    public class BluetoothDevice : Java.Lang.Object
    {
        public BluetoothDevice(string address, string name = null) { Address = address; Name = name; }

        public string Address { get; }
        public string Name { get; }
        public Bond BondState { get; private set; } = Bond.None;
        public Func<bool> PairingAccepted { get; set; } = () => true;
        public static TimeSpan PairingTime { get; set; } = TimeSpan.FromMilliseconds(600);

        public bool CreateBond()
        {
            if (BondState != Bond.None) return false;
            BondState = Bond.Bonding;
            System.Threading.Tasks.Task.Delay(PairingTime).ContinueWith(_ => BondState = PairingAccepted() ? Bond.Bonded : Bond.None);
            return true;
        }

        // A hidden Java method (reached through Class.GetMethod("removeBond")).
        internal bool RemoveBond()
        {
            if (BondState == Bond.None) return false;
            BondState = Bond.None;
            return true;
        }
    }
}

namespace Android.Icu.Util
{
    public class TimeZone : Java.Lang.Object
    {
        TimeZone(TimeZoneInfo info) { Info = info; }
        internal TimeZoneInfo Info { get; }
        public static TimeZone GetTimeZone(string id) =>
            new TimeZone(id == "UTC" || id == "GMT" ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(id));
    }

    public class Calendar : Java.Lang.Object
    {
        readonly TimeZone zone;
        DateTime local;

        Calendar(TimeZone zone) { this.zone = zone; local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zone.Info); }

        public static Calendar GetInstance(TimeZone zone) => new Calendar(zone);

        /// <summary>Sets the date (month from 0), keeping the time of day.</summary>
        public void Set(int year, int month, int date)
        {
            var first = new DateTime(year, 1, 1, local.Hour, local.Minute, local.Second, local.Millisecond);
            local = first.AddMonths(month).AddDays(date - 1);
        }

        public long TimeInMillis
        {
            get => new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), zone.Info)).ToUnixTimeMilliseconds();
            set => local = TimeZoneInfo.ConvertTimeFromUtc(DateTimeOffset.FromUnixTimeMilliseconds(value).UtcDateTime, zone.Info);
        }
    }
}

namespace Android.Icu.Text
{
    /// <summary>Namespace marker (TorreVia.Droid imports Android.Icu.Text).</summary>
    public abstract class UFormat : Java.Lang.Object { }
}

namespace Android
{
    public static class Resource
    {
        public static class Attribute
        {
            public const int StateFocused = 16842908;
            public const int StateEnabled = 16842910;
            public const int StateChecked = 16842912;
        }
    }
}
