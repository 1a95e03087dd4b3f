/*
 * Replaces the renderer for every Forms Label, setting its text size in dip from FontSize times
 * the system font scale clamped to 0.85–1.30. A StaticLabel uses its StaticSize unscaled instead.
 * Before the size is applied, FontAttributes is reset from IsBold for LabelWithBindableAttributes,
 * or normalised to Bold or None for other labels. This runs on element change and when IsBold or
 * StaticSize changes.
 */
using System;
using System.ComponentModel;
using TorreVia.Droid.Renderers;
using MobileControls.Common.Utils;
using static Android.Content.Res.Resources;
using Android.Util;
using MobileControls.Controls;
using Xamarin.Forms.Platform.Android;
using Label = Xamarin.Forms.Label;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Label), typeof(CustomLabelRenderer))]
namespace TorreVia.Droid.Renderers
{
    /// <summary>
    /// This class applies accessibility font scaling to the labels being used in Android
    /// </summary>
    public class CustomLabelRenderer : LabelRenderer
    {
        public CustomLabelRenderer(Android.Content.Context context) : base(context)
        {

        }
        #region Properties and Fields
        /// <summary>
        /// Upper and lower bounds of the font scale the labels follow.
        /// </summary>
        private const double MaxPointSize = 1.30;
        private const double MinPointSize = 0.85;

        #endregion

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);
                if (Control == null)
                    return;

                switch (e.PropertyName)
                {
                    // Only these two property names reapply size and weight; every other change
                    // goes only to the base renderer.
                    case nameof(LabelWithBindableAttributes.IsBold):
                    case nameof(StaticLabel.StaticSize):
                        SetFontForAccessibility(this.Element.FontSize);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CustomLabelRenderer", "OnElementPropertyChanged");
            }
        }

        /// <summary>
        /// Applies the proper font style to the label
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            try
            {
                base.OnElementChanged(e);
                //do not continue if control is null
                if (Control == null) return;

                // A null NewElement throws here, and the exception is logged.
                SetFontForAccessibility(e.NewElement.FontSize);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CustomLabelRenderer", "OnElementChanged");
            }
        }

        protected void SetFontForAccessibility(double fontsize)
        {
            double pointSize = GetNewFontSize(fontsize);
            SetNewFont();
            try
            {
                // Dip units keep Android from applying the user font scale a second time on top of
                // the clamped one.
                Control.SetTextSize(ComplexUnitType.Dip, (float)pointSize);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CustomLabelRenderer", "SetFontForAccessibility");
            }

            return;
        }

        protected double GetNewFontSize(double fontsize)
        {
            // A StaticLabel ignores both the passed size and the system scale.
            if (Element is StaticLabel)
            {
                StaticLabel l = Element as StaticLabel;
                return l.StaticSize;
            }

            float userFontScale = Android.Content.Res.Resources.System.Configuration.FontScale;

            // With FontSize 14, a scale of 1.5 clamps to 1.3, giving 18.2; 0.8 clamps to 0.85,
            // giving 11.9; 1.0 gives 14.
            if (userFontScale > MaxPointSize)
            {
                userFontScale = 1.30f;
            }
            else if (userFontScale < MinPointSize)
            {
                userFontScale = 0.85f;
            }

            return fontsize * userFontScale;
        }

        protected void SetNewFont()
        {
            // Setting FontAttributes raises a property change, but not for either name handled
            // above, so this does not loop.
            if (Element is LabelWithBindableAttributes)
            {
                LabelWithBindableAttributes l = Element as LabelWithBindableAttributes;
                if (l.IsBold)
                {
                    l.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                }
                else
                {
                    l.FontAttributes = Xamarin.Forms.FontAttributes.None;
                }
            }
            else
            {
                // Any value other than exactly Bold, such as Italic or Bold with Italic, becomes
                // None.
                if (Element.FontAttributes == Xamarin.Forms.FontAttributes.Bold)
                {
                    Element.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                }
                else
                {
                    Element.FontAttributes = Xamarin.Forms.FontAttributes.None;
                }
            }

        }
    }
}
