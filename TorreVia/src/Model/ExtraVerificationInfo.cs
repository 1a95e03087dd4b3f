using TorreVia.Common.Constants;

namespace TorreVia.Model
{
    /// <summary>
    /// Why an appliance id was refused; for WongApp, the app the id belongs to.
    /// </summary>
    public class ExtraVerificationInfo
    {
        public EExtraVerificationInfoType InfoType { get; set; }
        public AlternativeMobileApp AlternativeMobileApp { get; set; }
    }

    public class AlternativeMobileApp
    {
        public string DisplayName { get; set; }
        public string PlayUrl { get; set; }
        public string AppleUrl { get; set; }
    }
}
