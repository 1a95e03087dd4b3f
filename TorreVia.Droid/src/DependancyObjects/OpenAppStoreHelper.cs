/*
 * Builds a view intent for a market: URI and starts it from the main activity, so the store app
 * opens on this app's page; the result comes back as an already-completed task.
 */
using Android.App;
using TorreVia.Common.DependancyService;
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.OpenAppStoreHelper))]
namespace TorreVia.Droid.DependancyObjects
{
    public class OpenAppStoreHelper : Activity, IOpenAppStoreHelper
    {
        /// <summary>
        /// Opens this app's store page; true when the activity starts, false with the exception
        /// logged otherwise.
        /// </summary>
        public Task<bool> Launch()
        {
            try
            {
                var launchIntent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                // NewTask lets the intent start outside the current task.
                launchIntent.AddFlags(Android.Content.ActivityFlags.NewTask);
                launchIntent.SetData(Android.Net.Uri.Parse("market://details?id=com.Ralbenor.TorreVia"));
                MainActivity.Instance.StartActivity(launchIntent);
                // True only means StartActivity returned; if no app handles the market: URI, the
                // call throws and the catch returns false.
                return Task.FromResult<bool>(true);
            }
            catch (System.Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex, nameof(Launch), typeof(OpenAppStoreHelper).ToString());
                return Task.FromResult<bool>(false);
            }
        }
    }
}
