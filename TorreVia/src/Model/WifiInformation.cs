/*
 * Describes a scanned Wi-Fi network and sorts its frequency into a band, which decides whether the
 * network is supported on the current platform.
 */
using TorreVia.Common.Constants;
using Xamarin.Forms;

namespace TorreVia.Model
{
    public class WifiInformation
    {
        public string WifiSsid { get; set; }
        public int Frequency { get; set; }
        public int SignalStrength { get; set; }
        public bool IsConnected { get; set; }

        public EWifiFrequency WifiFrequency => GetWifiFrequency();

        /// <summary>
        /// On iOS every network is accepted, and elsewhere only the TwoG band is, so a frequency of
        /// 5180 is supported on iOS only.
        /// </summary>
        public bool IsFrequencySupported => WifiFrequency == EWifiFrequency.TwoG || Device.RuntimePlatform == "iOS";


        /// <summary>
        /// Used to hide the Frequency widget on iOS because it's not available there
        /// </summary>
        public bool IsFrequencyDisplaySupported => Device.RuntimePlatform != "iOS";

        public EWifiFrequency GetWifiFrequency()
        {
            // The bands are half-open ranges: 2437 gives TwoG, 5180 gives FiveG, and 0, 3000 or
            // 6000 fall through to Unknown.
            if (Frequency >= 2000 && Frequency < 3000)
            {
                return EWifiFrequency.TwoG;
            }
            else if (Frequency >= 5000 && Frequency < 6000)
            {
                return EWifiFrequency.FiveG;
            }

            return EWifiFrequency.Unknown;
        }
    }
}
