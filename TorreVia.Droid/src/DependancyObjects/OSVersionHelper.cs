/*
 * Reports through DependencyService whether the running API level is at least BuildVersionCodes.N;
 * an exception is logged and read as false.
 */
using Android.App;
using Android.OS;
using TorreVia.Common.DependancyService;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.OSVersionHelper))]
namespace TorreVia.Droid.DependancyObjects
{
    public class OSVersionHelper : Activity, IOSVersionHelper
    {
        public bool IsGreaterThanAndroid6()
        {
            try
            {
                return Build.VERSION.SdkInt >= BuildVersionCodes.N;
            }
            catch (System.Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex, nameof(IsGreaterThanAndroid6), typeof(OSVersionHelper).ToString());
                return false;
            }
        }
    }
}
