/*
 * A Prism-navigated page that shows a QR-only ZXing scanner view, built once in the constructor
 * but put on screen only when the bound view model calls the start action. Initialize hands the
 * view model two delegates, one to start scanning and one to refocus. Starting waits briefly,
 * attaches the scan handler, adds the view, turns scanning on and sets a two-second autofocus
 * timer that runs while a shared flag stays true. Each result goes back to the view model's
 * ScanCommand on the main thread. Leaving the page or refocusing detaches the handler, stops
 * scanning, clears the flag and removes the view.
 */
using System;
using Prism.Navigation;
using MobileControls.Common.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQRCodePage : ContentPage, INavigationAware, IInitialize
    {
        /// <summary>
        /// The timer callback returns this value, so setting it false ends the repeating autofocus
        /// timer at its next tick.
        /// </summary>
        bool _runAutoFocusTask = false;
        /// <summary>
        /// Created once and reused across starts and stops; it is only in the layout between a
        /// start and a stop.
        /// </summary>
        ZXingScannerView _scannerView;
        public ScanQRCodePage()
        {
            InitializeComponent();
            //  Hide the NavBar
            NavigationPage.SetHasNavigationBar(this, false);
            _scannerView = new ZXingScannerView
            {
                Options = new ZXing.Mobile.MobileBarcodeScanningOptions
                {
                    UseFrontCameraIfAvailable = false,
                    PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>() { ZXing.BarcodeFormat.QR_CODE },
                    TryHarder = true,
                    AutoRotate = false,
                    TryInverted = true,
                    DelayBetweenAnalyzingFrames = 5,
                    DelayBetweenContinuousScans = 5
                }
            };
        }

        public virtual void Initialize(INavigationParameters parameters)
        {
            try
            {
                // The delegates are wired only when the binding context is this view model type;
                // otherwise nothing ever starts the scanner.
                var viewModel = BindingContext as ViewModels.AddApplianceVerifyViewModel;
                if (viewModel != null)
                {
                    viewModel.StartScanningAction = ExecuteStartScanning;
                    viewModel.RefocusScanningAction = RefocusCamera;
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, "Initialize", "ScanQRCodePage");
            }
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                //  Stop scanning and remove the scanner from the page
                _scannerView.OnScanResult -= ScannerView_OnScanResult;
                _scannerView.IsScanning = false;
                _scannerView.IsAnalyzing = false;
                _runAutoFocusTask = false;

                // Removes index 0 on the assumption that the scanner, added by
                // ExecuteStartScanning, is the layout's first child.
                if (stkScannerView.Children.Count > 0)
                {
                    stkScannerView.Children.RemoveAt(0);
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, "OnDisappearing", "ScanQRCodePage");
            }
        }

        public void ScannerView_OnScanResult(ZXing.Result result)
        {
            // Runs the command on the main thread, so the view model can update bound UI from the
            // result.
            Device.BeginInvokeOnMainThread(() =>
            {
                var viewModel = BindingContext as ViewModels.AddApplianceVerifyViewModel;
                viewModel?.ScanCommand?.Execute(result);
            });
        }

        protected override bool OnBackButtonPressed()
        {
            var viewModel = BindingContext as ViewModels.AddApplianceVerifyViewModel;
            viewModel?.BackCommand.Execute(null);
            // Returning true cancels the default back navigation, leaving the view model's
            // BackCommand to decide what happens.
            return true;
        }

        void ExecuteStartScanning()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        //  Delay a short amount of time so the navigation animation
                        //  can finish before trying to add the camera to the page
                        await System.Threading.Tasks.Task.Delay(250);

                        _scannerView.HorizontalOptions = LayoutOptions.FillAndExpand;
                        _scannerView.VerticalOptions = LayoutOptions.FillAndExpand;

                        //  Start scanning and add the scanner to the page
                        _scannerView.OnScanResult -= ScannerView_OnScanResult;
                        _scannerView.OnScanResult += ScannerView_OnScanResult;
                        stkScannerView.Children.Add(_scannerView);
                        _scannerView.IsScanning = true;
                        _scannerView.IsAnalyzing = true;
                        _scannerView.AutoFocus();
                        _runAutoFocusTask = true;

                        // Two seconds. Each tick refocuses while the view is scanning, and
                        // returning the flag keeps the timer alive until OnNavigatedFrom or
                        // RefocusCamera clears it.
                        TimeSpan ts = new TimeSpan(0, 0, 0, 2, 0);
                        Device.StartTimer(ts, () =>
                        {
                            try
                            {
                                if (_scannerView.IsScanning)
                                {
                                    _scannerView?.AutoFocus();
                                }
                            }
                            catch { }
                            return _runAutoFocusTask;
                        });
                    }
                    catch (System.Exception ex)
                    {
                        Logger.LogException(ex, "ExecuteStartScanning", "ScanQRCodePage");
                    }
                });
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, "ExecuteStartScanning", "ScanQRCodePage");
            }
        }

        /// <summary>
        /// Tears the scanner down the same way as OnNavigatedFrom, then starts it again, because
        /// re-adding the view leads to a fresh AutoFocus call.
        /// </summary>
        void RefocusCamera()
        {
            try
            {
                _scannerView.OnScanResult -= ScannerView_OnScanResult;
                _scannerView.IsScanning = false;
                _scannerView.IsAnalyzing = false;
                _runAutoFocusTask = false;

                //  Remove the scanner
                if (stkScannerView.Children.Count > 0)
                {
                    stkScannerView.Children.RemoveAt(0);
                }

                //  Add the scanner back so the AutoFocus function gets called
                ExecuteStartScanning();
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, "OnDisappearing", "ScanQRCodePage");
            }
        }
    }
}
