/*
 * Hides the soft keyboard for shared code through the Xamarin.Forms DependencyService. It uses
 * MainActivity.Instance to reach the InputMethodManager and the window that holds focus, then
 * clears focus.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views.InputMethods;
using TorreVia.Common.DependancyService;
using Log = MobileControls.Common.Utils.Logger;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.KeyboardHelper))]
namespace TorreVia.Droid.DependancyObjects
{
    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            try
            {
                var activity = MainActivity.Instance;
                var inputMethodManager = activity.GetSystemService(Context.InputMethodService) as InputMethodManager;
                // If the service is missing or is not an InputMethodManager, nothing is hidden and
                // focus is left as it is.
                if (inputMethodManager != null)
                {
                    var currentActivity = (Activity)activity;
                    // CurrentFocus is null when no view has focus, and then a null token is
                    // passed.
                    IBinder token = currentActivity.CurrentFocus?.WindowToken;
                    inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
                    currentActivity.Window.DecorView.ClearFocus();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including MainActivity.Instance being null, is logged and not
                // rethrown.
                Log.LogException(ex);
            }
        }
    }
}
