// Stands in for ZXing.Net.Mobile's ZXingScannerView (assembly ZXing.Net.Mobile.Forms): the camera view that
// reports each barcode it reads through OnScanResult. The camera is the phone's: the phone hands what it
// "sees" to RaiseScanResult, which reports it only while the view is scanning and analysing and only for a
// format the Options accept. ZXing.Result comes from the served ZXing.Net.
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView));
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);
        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty); set => SetValue(OptionsProperty, value); }
        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }

        /// <summary>Focusing the lens is the phone camera's own business.</summary>
        public void AutoFocus() { }

        /// <summary>The phone camera read a barcode: returns whether the view reported it.</summary>
        public bool RaiseScanResult(Result result)
        {
            if (result == null || !IsScanning || !IsAnalyzing)
                return false;
            var formats = Options?.PossibleFormats;
            if (formats != null && formats.Count > 0 && !formats.Contains(result.BarcodeFormat))
                return false;
            var handler = OnScanResult;
            if (handler == null)
                return false;
            handler(result);
            return true;
        }
    }
}
