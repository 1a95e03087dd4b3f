// Stands in for ZXing.Net.Mobile's scanning options (assembly ZXing.Net.Mobile.Core): which camera and which
// barcode formats a scan uses and how often frames are analysed. Barcode types come from the served ZXing.Net.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? UseFrontCameraIfAvailable { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool? TryHarder { get; set; }
        public bool? AutoRotate { get; set; }
        public bool TryInverted { get; set; }
        public int DelayBetweenAnalyzingFrames { get; set; }
        public int DelayBetweenContinuousScans { get; set; }
    }
}
