/*
 * Adds an eye icon to the end of an Android EditText and toggles password masking when that icon
 * is tapped. OnAttached sets the icon and installs OnDrawableTouchListener, which checks whether a
 * finger lift lands on the icon. A lift on the icon swaps masking and icon; a lift elsewhere
 * focuses the field and asks for the soft keyboard. Every element property change reapplies a 10
 * pixel end padding.
 */
using System;
using System.ComponentModel;
using Android.Views;
using Android.Widget;
using MobileControls.Common.Utils;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: Xamarin.Forms.ExportEffect(typeof(TorreVia.Droid.Effects.ShowHidePassEffect), "ShowHidePassEffect")]
namespace TorreVia.Droid.Effects
{
    public class ShowHidePassEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
                    ConfigureControl();
        }

        protected override void OnDetached() { }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            try
            {
                // Keeps a 10 pixel gap between the icon and the right edge.
                Control?.SetPaddingRelative(0, 0, 10, 0);
            }
            catch
            { }
        }

        private void ConfigureControl()
        {
            try
            {
                // The cast throws when the native control is not an EditText; the error is logged
                // and no icon or listener is set.
                var control = (EditText)Control;
                control.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.ic_visibility_on, 0);
                control.SetOnTouchListener(new OnDrawableTouchListener());
            }
            catch(Exception e)
            {
                Logger.LogException(e, "ConfigureControl", typeof(ShowHidePassEffect).ToString());
            }
        }
    }

    public class OnDrawableTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public bool OnTouch(View v, MotionEvent e)
        {
            // Only the finger lift is handled; down and move events fall through to the EditText's
            // own handling.
            if (v is EditText editText && e.Action == MotionEventActions.Up)
            {
                try
                {
                    
                    EditText et = (EditText)v;
                    // Hit test for the end drawable: with Right 500, PaddingRight 10 and a 48
                    // pixel wide icon, a touch at X 442 or more counts as a tap on the icon.
                    if (e.GetX() >= (et.Right - et.PaddingRight - et.GetCompoundDrawables()[2].Bounds.Width()))
                    {
                        // A null transformation means the text is shown, so the tap masks it again
                        // and shows the "visibility on" icon.
                        if (et.TransformationMethod == null)
                        {
                            et.TransformationMethod = global::Android.Text.Method.PasswordTransformationMethod.Instance;
                            et.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.ic_visibility_on, 0);
                            // Puts the cursor back at the end of the text after the toggle.
                            et.SetSelection(et.Text.Length);
                        }
                        else
                        {
                            et.TransformationMethod = null;
                            et.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.ic_visibility_off, 0);
                            et.SetSelection(et.Text.Length);
                        }
                        // Returning true consumes the tap on the icon so the EditText does not
                        // also handle it.
                        return true;
                    }
                    else
                    {
                        ShowKeyboard(v);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "OnTouch", typeof(ShowHidePassEffect).ToString());
                }
            }
            return false;
        }


        /// <summary>
        /// Focuses the view and asks the input method manager to show the soft keyboard implicitly.
        /// </summary>
        static void ShowKeyboard( global::Android.Views.View pview)
        {
            pview.RequestFocus();
            var imm = global::Android.App.Application.Context.GetSystemService("input_method") as global::Android.Views.InputMethods.InputMethodManager;
            if (imm != null)
            {

                imm.ShowSoftInput(pview, global::Android.Views.InputMethods.ShowFlags.Implicit);
            }
        }
    }
}
