/*
 * How country selection opens; FirstTimePopup is the same value, 0, as AutoPopup.
 */
namespace TorreVia.Common.Constants
{
    public enum ESelectCountryMode
    {
        AutoPopup,
        ManualPopup,
        ManualPopupFromSettings,
        FirstTimePopup = AutoPopup
    }
}
