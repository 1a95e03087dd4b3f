/*
 * Wi-Fi band: Unknown (0, the default), TwoG or FiveG.
 */
namespace TorreVia.Common.Constants
{
    public enum EWifiFrequency
    {
        Unknown,
        TwoG,
        FiveG
    }
}
