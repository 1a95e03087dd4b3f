/*
 * Reports whether a screen reader with touch exploration is running and speaks text aloud, both
 * through the Android AccessibilityManager taken from the current activity.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.AccessibilityServices;
using Android.Views.Accessibility;
using TorreVia.Common.DependancyService;
using MobileControls.Common.Utils;
using Plugin.CurrentActivity;
using Android.Runtime;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.AccessibilityExtension))]
namespace TorreVia.Droid.DependancyObjects
{
    public class AccessibilityExtension : IAccessibilityExtensions
    {
        public bool IsAccessibilityEnabled()
        {
            try
            {
                var context = CrossCurrentActivity.Current.Activity;
                var accessibilityManager = (AccessibilityManager) context.GetSystemService(Android.Content.Context.AccessibilityService);
                var accessibility = accessibilityManager.GetEnabledAccessibilityServiceList(FeedbackFlags.All);
                // Both flags must be on: accessibility enabled alone, with touch exploration off,
                // still returns false.
                if (accessibilityManager.IsEnabled && accessibilityManager.IsTouchExplorationEnabled)
                {
                    System.Console.WriteLine("DROID voice over is active");
                    return true;
                }
		
                return false;
            }
            catch (Exception ex)
            {
				// Any failure here, such as no current activity yet, is logged and reported as
				// accessibility being off.
				Logger.LogEvent("Error checking if voice over is active: " + ex.Message, "IsAccessibilityEnabled", typeof(AccessibilityExtension).ToString());
                return false;    
            }
        }

        public Task SendAccessibilityText(string text)
        {
            var context = CrossCurrentActivity.Current.Activity;
            var accessibilityManager = (AccessibilityManager)context.GetSystemService(Android.Content.Context.AccessibilityService);

            // An Announcement event asks the active screen reader to speak its text without moving
            // focus.
            var accessibilityEvent = AccessibilityEvent.Obtain();
            accessibilityEvent.EventType = EventTypes.Announcement;
            accessibilityEvent.Text.Add(new Java.Lang.String(text));
            accessibilityManager.SendAccessibilityEvent(accessibilityEvent);
            // The send happens synchronously, so the returned task is already complete.
            return Task.FromResult(true);
        }
    }
}
