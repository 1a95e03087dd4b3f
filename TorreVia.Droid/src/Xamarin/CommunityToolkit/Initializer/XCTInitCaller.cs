/*
 * Wraps the Xamarin Community Toolkit's XCT.Init in an instance method for callers to invoke.
 */
using Android.Content;
using Java.Lang;
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    #region Caller

    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            XCT.Init();
        }
    }

    #endregion
}
