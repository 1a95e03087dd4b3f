/*
 * Renders BottomTabbedPage around a Material BottomNavigationView found by walking the renderer's
 * view tree. The renderer keeps a notification badge on one tab in step with
 * HasUnreadNotifications, both when the element is attached and when that property changes.
 * OnLayout picks the label mode from the system font scale and creates a thin colored bar inside
 * the navigation view. The ItemSelected handler then slides that bar under the chosen tab. Dispose
 * unhooks the handler and disposes the views, and the _disposed flag stops later badge updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using TorreVia.Controls;
using TorreVia.Droid.Renderers.Utils;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;
using MobileControls.Common.Utils;
using TorreVia.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using Orientation = Xamarin.Essentials.DeviceDisplay;
using View = Android.Views.View;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(BottomTabbedPage), typeof(BottomNavTabPageRenderer))]
namespace TorreVia.Droid.Renderers
{
    public class BottomNavTabPageRenderer : TabbedPageRenderer
    {
        /// <summary>
        /// Set once in Dispose; the badge code checks it before touching bnav.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Makes sure the bar is added and sized only once when labels show only on the selected
        /// item.
        /// </summary>
        private bool barSet;
        /// <summary>
        /// The navigation view found in OnElementChanged; OnLayout and the selection handler depend
        /// on it.
        /// </summary>
        private BottomNavigationView bnav;
        /// <summary>
        /// Indicator bar, created lazily in OnLayout and moved by the selection handler.
        /// </summary>
        private View topRectangle;

        public BottomNavTabPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            try
            {
                if (e.NewElement != null)
                {
                    // Searches every descendant; SingleOrDefault throws when there are two
                    // BottomNavigationViews, which the outer catch logs.
                    var children = GetAllChildViews(ViewGroup);
                    var bNav =
                        children.SingleOrDefault(x => x is BottomNavigationView) as BottomNavigationView;
                    if (bNav != null)
                    {
                        // If none is found, any earlier bnav is kept.
                        bnav = bNav;
                    }

                    {
                        try
                        {
                            if (e.NewElement == null) return;

                            var bottomTabbedPage = (BottomTabbedPage)e.NewElement;

                            if (bottomTabbedPage == null || bnav == null || _disposed) return;
                            // TabIndexForNotificationIcon is a menu position; the badge itself is
                            // keyed by that item's ItemId.
                            var tab = bnav.Menu.GetItem(bottomTabbedPage.TabIndexForNotificationIcon);

                            if (bottomTabbedPage.HasUnreadNotifications)
                                bnav.GetOrCreateBadge(tab.ItemId);
                            else
                                bnav.RemoveBadge(tab.ItemId);
                        }
                        catch
                        {
                        }
                    }

                }

                // Unhooking before hooking means that re-attaching to the same bnav does not
                // subscribe the handler twice.
                if (e.OldElement != null && bnav != null)
                {
                    bnav.ItemSelected -= BNav_NavigationItemSelected;
                }

                if (e.NewElement != null && bnav != null)
                {
                    bnav.ItemSelected += BNav_NavigationItemSelected;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnElementChanged", "BottomTabRenderer");
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Repeated Dispose calls return here, so the views are disposed once and
                // base.Dispose runs once.
                if (_disposed) return;
                if (disposing)
                {
                    if (bnav != null)
                    {
                        bnav.ItemSelected -= BNav_NavigationItemSelected;
                        topRectangle?.Dispose();
                        bnav?.Dispose();
                    }
                }

                _disposed = true;

                base.Dispose(disposing);
            }
            catch
            {
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Posted to the main thread because it changes views; the property-name filter runs
            // there as well.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (e.PropertyName != BottomTabbedPage.HasUnreadNotificationsProperty.PropertyName) return;
                try
                {
                    if (Element == null) return;

                    var bottomTabbedPage = (BottomTabbedPage)Element;

                    if (bottomTabbedPage == null || bnav == null || _disposed) return;
                    var tab = bnav.Menu.GetItem(bottomTabbedPage.TabIndexForNotificationIcon);

                    if (bottomTabbedPage.HasUnreadNotifications)
                        bnav.GetOrCreateBadge(tab.ItemId);
                    else
                        bnav.RemoveBadge(tab.ItemId);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "SetBadgeOnAndroidBottomBar", "BottomTabRenderer");
                }
            });
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            try
            {
                // FontScale 1.0 is the default size. At 1.1 or less the mode is 1, which shows
                // labels on every item; anything larger uses 0, which shows a label only on the
                // selected item.
                float fontSize = Android.Content.Res.Resources.System.Configuration.FontScale;

                if (fontSize <= (double)1.1)
                {
                    var children = GetAllChildViews(ViewGroup);
                    var bNav =
                        children.SingleOrDefault(x => x is BottomNavigationView) as BottomNavigationView;

                    if (bNav != null)
                        bNav.LabelVisibilityMode = 1;
                }

                else
                {
                    var children = GetAllChildViews(ViewGroup);
                    var bNav =
                        children.SingleOrDefault(x => x is BottomNavigationView) as BottomNavigationView;

                    if (bNav != null)
                        bNav.LabelVisibilityMode = 0;
                }

                try
                {
                    if (bnav.LabelVisibilityMode == 0)
                    {
                        var children = GetAllChildViews(ViewGroup);
                        var childrenList = children.Where(x => x is BottomNavigationItemView).ToList();

                        // In mode 0 the first pass only creates the bar; a later layout pass adds
                        // it to the navigation view and sizes it.
                        if (topRectangle == null)
                        {
                            topRectangle = new View(Context);
                            topRectangle.SetBackgroundColor(Color.ParseColor("#D83250"));
                            topRectangle.SetY(childrenList[0].GetY());
                        }

                        else if (!barSet)
                        {
                            // With item views 300 wide and a 1080 pixel display, usableSpace is
                            // 180 and the bar starts at X 60.
                            int scalingFactor = childrenList[0].Width * 3;
                            float usableSpace = (float)(Orientation.MainDisplayInfo.Width - scalingFactor);

                            topRectangle.SetX(usableSpace / 3);
                            bnav.AddView(topRectangle);

                            // BottomNavigationView is a FrameLayout, so AddView gives the bar
                            // FrameLayout.LayoutParams.
                            var layoutParams = (FrameLayout.LayoutParams)topRectangle.LayoutParameters;
                            // For a 1080 display the bar is 240 wide (360 minus 120), 8 high, with
                            // a 60 pixel left margin, centred in a third of the screen.
                            layoutParams.Width = (int)(Orientation.MainDisplayInfo.Width / 3.0) - 120;
                            layoutParams.Height = 8;
                            layoutParams.SetMargins(60, 0, 0, 0);
                            barSet = true;
                        }
                    }
                    else
                    {
                        // In mode 1 the bar is created, added and sized in one pass; after that
                        // topRectangle is non-null, so this runs once.
                        if (topRectangle == null)
                        {
                            var children = GetAllChildViews(ViewGroup);
                            var childrenList = children.Where(x => x is BottomNavigationItemView).ToList();

                            topRectangle = new View(Context);
                            topRectangle.SetBackgroundColor(Color.ParseColor("#D83250"));
                            topRectangle.SetY(childrenList[0].GetY());

                            bnav.AddView(topRectangle);

                            var layoutParams = (FrameLayout.LayoutParams)topRectangle.LayoutParameters;
                            layoutParams.Width = (int)(Orientation.MainDisplayInfo.Width / 3.0) - 120;
                            layoutParams.Height = 8;
                            layoutParams.SetMargins(60, 0, 0, 0);
                        }
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error setting bar: {ex}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error setting ShiftMode: {ex}");
            }
        }
        
        private void BNav_NavigationItemSelected(object sender, NavigationBarView.ItemSelectedEventArgs e)
        {
            // Forwards to the base tab handling so the page actually switches; GetItem reads the
            // item id as a menu position.
            OnNavigationItemSelected(bnav.Menu.GetItem(e.Item.ItemId));

            // Used only for its width in mode 0.
            var menuItemView = (BottomNavigationItemView)FindViewById(e.Item.ItemId);

            // Ids 0, 1 and 2 are treated as three equal tabs. The translations are offsets from
            // the bar's start X; on a 1080 display they are 0, 360 and 720 in mode 1. In mode 0,
            // with 300-wide items, tab 0 is 60, tab 1 is 360 and tab 2 is 1080 minus 360 minus 60,
            // which is 660.
            switch (e.Item.ItemId)
            {
                case 0:
                    {
                        if (bnav.LabelVisibilityMode == 1)
                        {
                            topRectangle.Animate().TranslationX(0);
                        }
                        else
                        {
                            int scalingFactor = menuItemView.Width * 3;
                            float usableSpace = (float)(Orientation.MainDisplayInfo.Width - scalingFactor);
                        
                            topRectangle.Animate().TranslationX(usableSpace / 3);
                        }

                        break;
                    }
                case 1:
                    {
                        topRectangle.Animate().TranslationX((float)(Orientation.MainDisplayInfo.Width / 3.0));
                        break;
                    }
                case 2:
                    {
                        if (bnav.LabelVisibilityMode == 1)
                        {
                            topRectangle.Animate()
                                .TranslationX((float)(Orientation.MainDisplayInfo.Width / 3.0) * 2);
                        }
                        else
                        {
                            int scalingFactor = menuItemView.Width * 3;
                            float usableSpace = (float)(Orientation.MainDisplayInfo.Width - scalingFactor);
                            topRectangle.Animate()
                                .TranslationX((float)Orientation.MainDisplayInfo.Width - (float)(Orientation.MainDisplayInfo.Width / 3.0) - (usableSpace / 3));
                        }

                        break;
                    }
            }
        }
        /// <summary>
        /// Collects descendants depth-first, each child before its own children, and leaves out the
        /// root unless it is not a group. For example, a root with children A (holding a1) and B
        /// gives A, a1, B.
        /// </summary>
        List<Android.Views.View> GetAllChildViews(Android.Views.View view)
        {
            if (!(view is Android.Views.ViewGroup viewGroup))
                return new List<Android.Views.View> { view };

            var result = new List<Android.Views.View>();

            for (var i = 0; i < viewGroup.ChildCount; i++)
            {
                var child = viewGroup.GetChildAt(i);

                var list = new List<Android.Views.View> { child };
                list.AddRange(GetAllChildViews(child));

                result.AddRange(list);
            }
            return result.Distinct().ToList();
        }
    }
}
