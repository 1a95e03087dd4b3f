/*
 * Shows Material time and date pickers for shared code and passes the user's choice back through
 * callbacks stored in fields. One instance is the listener for both pickers: confirm, dismiss, and
 * the time picker's click. Each Show method stores its callbacks and picker, shows the dialog
 * synchronously and restyles its views. It then hooks a layout-change handler that reapplies the
 * styling (time) or resizes and refreshes the calendar frame (date). Confirming clears
 * cancelCallback before the dialog closes, so OnDismiss calls it only for a close without
 * confirming. Callbacks live in fields, so showing a second picker replaces those of the first.
 */
using Android.Content;
using Android.Graphics;
using Android.Icu.Text;
using Android.Icu.Util;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using TorreVia.Common.DependancyService;
using Google.Android.Material.Button;
using Google.Android.Material.Chip;
using Google.Android.Material.DatePicker;
using Google.Android.Material.Shape;
using Google.Android.Material.TimePicker;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using AndroidDate = Android.Icu.Util.Calendar;
using Button = Android.Widget.Button;
using Color = Android.Graphics.Color;
using DateTime = System.DateTime;
using Object = Java.Lang.Object;
using TimeSpan = System.TimeSpan;
using View = Android.Views.View;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.MaterialPickers))]
namespace TorreVia.Droid.DependancyObjects
{
    public class MaterialPickers : Object, IMaterialPickers, View.IOnClickListener, IDialogInterfaceOnDismissListener, IMaterialPickerOnPositiveButtonClickListener
    {
        private MaterialTimePicker timePicker;
        private MaterialDatePicker datePicker;
        private Action<TimeSpan> timeSelectedCallback;
        private Action<DateTime> dateSelectedCallback;
        /// <summary>
        /// Shared by both pickers and set to null on confirm, which turns the dismissal that
        /// follows into a no-op.
        /// </summary>
        private Action cancelCallback;
        /// <summary>
        /// First measured height of the date picker's calendar frame; 0 means not yet recorded.
        /// </summary>
        private int originalHeight;
        /// <summary>
        /// Set once the calendar fragment has been detached and reattached, and reset when the
        /// first-child branch of Frame_LayoutChange runs, so the refresh is posted once per switch.
        /// </summary>
        private bool calendarReplaced;

        /// <summary>
        /// Receives the time picker's confirm click, since MaterialTimePicker takes a
        /// View.IOnClickListener for its positive button. Hour and minute are read before anything
        /// else, and cancelCallback is cleared. The time callback then runs after a 100 ms delay,
        /// and a dismissal arriving in that window calls nothing. The method is async void, so the
        /// empty catch is the only place its exceptions end.
        /// </summary>
        public async void OnClick(View v)
        {
            try
            {
                TimeSpan selectedTime = new TimeSpan(timePicker.Hour, timePicker.Minute, 0);
                cancelCallback = null;
                await Task.Delay(100);
                timeSelectedCallback?.Invoke(selectedTime);
                timePicker.Dispose();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fires for both pickers; only a close without a confirm still has a cancel callback set.
        /// </summary>
        public void OnDismiss(IDialogInterface dialog)
        {
            cancelCallback?.Invoke();
        }


        /// <summary>
        /// Hours and Minutes drop any whole days, so a span of 1 day 2 hours opens at 02:00.
        /// ShowNow commits the dialog at once, and the View lookups below rely on that. Lookups
        /// with raw integer IDs return null when no view matches, and this method has no catch, so
        /// a miss throws to the caller.
        /// </summary>
        public void ShowMaterialTimePicker(TimeSpan selectedTime, Action<TimeSpan> okcallBack, Action cancelCallBack = null, bool is24Hours = true)
        {
            this.timeSelectedCallback = okcallBack;
            this.cancelCallback = cancelCallBack;
            var builder = new MaterialTimePicker.Builder()
              .SetHour(selectedTime.Hours)
              .SetMinute(selectedTime.Minutes)
              .SetInputMode(MaterialTimePicker.InputModeKeyboard)
              .SetTimeFormat(is24Hours ? TimeFormat.Clock24h : TimeFormat.Clock12h);

            timePicker = builder.Build();
            timePicker.AddOnPositiveButtonClickListener(this);
            timePicker.AddOnDismissListener(this);
            timePicker.ShowNow((MainActivity.Instance as AppCompatActivity).SupportFragmentManager, "materialTimePicker");

            var root = timePicker.View;
            root.SetBackgroundColor(Color.White);
            var headerTitle = root.FindViewById<TextView>(Resource.Id.header_title);
            headerTitle.SetTextColor(Color.ParseColor("#4D4E4C"));

            var canceButton = root.FindViewById<Button>(Resource.Id.material_timepicker_cancel_button);
            canceButton.SetTextColor(Color.ParseColor("#4D4E4C"));

            var inputgroup = root.FindViewById<ViewGroup>(2131231043);
            inputgroup.SetBackgroundColor(Color.White);

            var hourAmPmTogle = inputgroup.FindViewById<MaterialButtonToggleGroup>(Resource.Id.material_clock_period_toggle);
            hourAmPmTogle.SetBackgroundColor(Color.White);
            var am = (MaterialButton)hourAmPmTogle.GetChildAt(0);

            // A ColorStateList takes the first state set that matches: a checked button gets
            // #F2F2F6, and an unchecked enabled one gets white.
            int[][] states = new int[][]
            {
                new int[] { Android.Resource.Attribute.StateChecked },
                new int[]{ Android.Resource.Attribute.StateEnabled }
            };

            int[] colors = new int[]
            {
                Color.ParseColor("#F2F2F6"),
                Color.White,
            };

            var colorlist = new Android.Content.Res.ColorStateList(states, colors);
            am.BackgroundTintList = colorlist;
            am.SetStrokeColorResource(Resource.Color.light_grey);

            var pm = (MaterialButton)hourAmPmTogle.GetChildAt(1);
            pm.SetStrokeColorResource(Resource.Color.light_grey);
            pm.BackgroundTintList = colorlist;


            // Every enabled chip matches the first entry, so it gets #F2F2F6 whether or not it is
            // focused; white applies only to a focused chip that is disabled.
            int[][] chipstates = new int[][]
            {
                new int[] { Android.Resource.Attribute.StateEnabled },
                new int[]{ Android.Resource.Attribute.StateFocused }
            };

            int[] chipcolors = new int[]
            {
                Color.ParseColor("#F2F2F6"),
                Color.White,
            };

            var chipcolorlist = new Android.Content.Res.ColorStateList(chipstates, chipcolors);

            var timeinputframe = inputgroup.FindViewById<ViewGroup>(2131231026);
            timeinputframe.SetBackgroundColor(Color.White);
            var inputChip = timeinputframe.FindViewById<Chip>(2131231033);
            inputChip.ChipBackgroundColor = chipcolorlist;

            var onputChip1 = timeinputframe.FindViewById<Chip>(2131231036);
            onputChip1.ChipBackgroundColor = chipcolorlist;

            var frame = timePicker.View.FindViewById<ViewGroup>(2131231037);
            // Reapplies this styling through View_LayoutChange on every layout pass of that frame.
            frame.LayoutChange += View_LayoutChange;
        }



        /// <summary>
        /// Calendar.Set changes only year, month and day, so each bound keeps the current UTC time
        /// of day from GetInstance; months are zero-based, hence Month - 1. Day values from the
        /// picker are UTC midnights. So with minimumDate 10 March, start is 9 March plus the
        /// current time, which puts 9 March 00:00 below it and 10 March inside the range. The
        /// maximumDate day at 00:00 stays under end, so it is valid too.
        /// </summary>
        public void ShowMaterialDatePicker(DateTime selectedDate, DateTime minimumDate, DateTime maximumDate, Action<DateTime> okcallBack, Action cancelCallBack = null)
        {
            this.dateSelectedCallback = okcallBack;
            this.cancelCallback = cancelCallBack;
            var builder = MaterialDatePicker.Builder.DatePicker();
            CalendarConstraints.Builder constraintsBuilderRange = new CalendarConstraints.Builder();
            var startCalendar = AndroidDate.GetInstance(Android.Icu.Util.TimeZone.GetTimeZone("UTC"));
            var start = minimumDate.Date.Subtract(TimeSpan.FromDays(1));
            startCalendar.Set(start.Year, start.Month - 1, start.Day);
            var endCalendar = AndroidDate.GetInstance(Android.Icu.Util.TimeZone.GetTimeZone("UTC"));
            endCalendar.Set(maximumDate.Year, maximumDate.Month - 1, maximumDate.Day);
            var opencalendar = AndroidDate.GetInstance(Android.Icu.Util.TimeZone.GetTimeZone("UTC"));
            opencalendar.Set(selectedDate.Year, selectedDate.Month - 1, selectedDate.Day);

            constraintsBuilderRange.SetStart(startCalendar.TimeInMillis);
            constraintsBuilderRange.SetEnd(endCalendar.TimeInMillis);
            constraintsBuilderRange.SetOpenAt(opencalendar.TimeInMillis);
            // The validator gets the same start and end milliseconds as the navigation bounds, so
            // the days shown and the days allowed agree.
            var constraintsBuilder = constraintsBuilderRange.SetValidator(new RangeValidator(startCalendar.TimeInMillis, endCalendar.TimeInMillis)).Build();
            builder.SetCalendarConstraints(constraintsBuilder);
            builder.SetInputMode(MaterialDatePicker.InputModeText);
            builder.SetSelection(opencalendar.TimeInMillis);
            builder.SetTheme(Resource.Style.ThemeOverlay_TorreVia_Picker);
            datePicker = builder.Build();
            datePicker.AddOnDismissListener(this);
            datePicker.AddOnPositiveButtonClickListener(this);
            datePicker.ShowNow((MainActivity.Instance as AppCompatActivity).SupportFragmentManager, "materialDatePicker");
            // Frame_LayoutChange resizes and refreshes this frame whenever its layout changes.
            var frame = datePicker.View.FindViewById<FrameLayout>(Resource.Id.mtrl_calendar_frame);
            frame.SetBackgroundColor(Color.White);
            frame.LayoutChange += Frame_LayoutChange;
            var root = datePicker.View.FindViewById<LinearLayout>(2131230884);
            root.SetBackgroundColor(Color.White);
        }


        /// <summary>
        /// Receives the date picker's selection as a boxed Java long of Unix milliseconds.
        /// DateTimeOffset.DateTime gives the UTC clock value with Unspecified kind; e.g. 86,400,000
        /// becomes 2 January 1970 00:00. A failed cast or callback is swallowed by the empty catch.
        /// </summary>
        public void OnPositiveButtonClick(Object p0)
        {
            try
            {
                long val = (long)p0;
                cancelCallback = null;

                dateSelectedCallback?.Invoke(DateTimeOffset.FromUnixTimeMilliseconds(val).DateTime);
                datePicker.Dispose();
            }
            catch
            {

            }

        }

        /// <summary>
        /// Repeats the colour styling from ShowMaterialTimePicker on each layout change of the
        /// frame it was hooked to, since sender is that frame.
        /// </summary>
        private void View_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {

            ViewGroup root = sender as ViewGroup;
            root.SetBackgroundColor(Color.White);

            #region HourToggleGroup
            var hourAmPmTogle = root.FindViewById<MaterialButtonToggleGroup>(Resource.Id.material_clock_period_toggle);
            hourAmPmTogle.SetBackgroundColor(Color.White);
            var am = (MaterialButton)hourAmPmTogle.GetChildAt(0);

            int[][] states = new int[][]
            {
                new int[] { Android.Resource.Attribute.StateChecked },
                new int[]{ Android.Resource.Attribute.StateEnabled }
            };

            int[] colors = new int[]
            {
                Color.ParseColor("#F2F2F6"),
                Color.White,
            };

            var colorlist = new Android.Content.Res.ColorStateList(states, colors);
            am.BackgroundTintList = colorlist;
            am.SetStrokeColorResource(Resource.Color.light_grey);

            var pm = (MaterialButton)hourAmPmTogle.GetChildAt(1);
            pm.SetStrokeColorResource(Resource.Color.light_grey);
            pm.BackgroundTintList = colorlist;
            #endregion



            #region HourKeyPad
            int[][] chipstates = new int[][]
            {
                new int[] { Android.Resource.Attribute.StateEnabled },
                new int[]{ Android.Resource.Attribute.StateFocused }
            };

            int[] chipcolors = new int[]
            {
                Color.ParseColor("#F2F2F6"),
                Color.White,
            };

            var chipcolorlist = new Android.Content.Res.ColorStateList(chipstates, chipcolors);

            #endregion

            #region AmPmToggle
            // Reaches the chips by position, through child 0 of the root and child 0 of each frame
            // found. A layout whose children differ would make a cast or call here throw.
            var clockfacevw = (ViewGroup)root.GetChildAt(0);
            var timeinputframe = clockfacevw.FindViewById<ViewGroup>(2131231032);
            var inputChip = (Chip)timeinputframe.GetChildAt(0);
            inputChip.ChipBackgroundColor = chipcolorlist;

            var dayinputframe = clockfacevw.FindViewById<ViewGroup>(2131231035);
            var onputChip1 = (Chip)dayinputframe.GetChildAt(0);
            onputChip1.ChipBackgroundColor = chipcolorlist;
            #endregion

        }


        /// <summary>
        /// Two cases, chosen by the ID of the frame's first child. For the given ID, the frame is
        /// sized to that child plus both paddings, the date field is restyled and calendarReplaced
        /// is cleared. Example: a child 200 high with paddings 16 and 16 inside a frame with
        /// paddings 8 and 8 gives 248. For any other child, it restores the recorded height and
        /// detaches then reattaches the calendar fragment, once per switch.
        /// </summary>
        private void Frame_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            FrameLayout frame = sender as FrameLayout;
            if (originalHeight == 0)
                originalHeight = frame.Height;

            var root = frame.GetChildAt(0);
            if (root.Id == 2131231065)
            {
                frame.LayoutParameters.Height = root.Height + root.PaddingTop + root.PaddingBottom + frame.PaddingBottom + frame.PaddingTop;

                var date_selector_title = frame.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.mtrl_picker_text_input_date);
                var root1 = (ViewGroup)date_selector_title.GetChildAt(0);

                var datetext = root1.GetChildAt(1) as Google.Android.Material.TextField.TextInputEditText;
                if (datetext != null)
                {
                    // Mutate on a fresh drawable from the constant state gives this field its own
                    // copy, so the colour changes below stay off other views that share the
                    // original drawable.
                    MaterialShapeDrawable shapeDrawable = (MaterialShapeDrawable)datetext.Background.GetConstantState().NewDrawable().Mutate();
                    // Transparent fill applies only while the field is focused; the SrcAtop filter
                    // tints the drawn shape with #72246C.
                    int[][] states = new int[][]
                    {
                        new int[] { Android.Resource.Attribute.StateFocused },
                    };

                    int[] colors = new int[]
                    {
                        Android.Graphics.Color.Transparent,

                    };

                    var colorlist = new Android.Content.Res.ColorStateList(states, colors);

                    shapeDrawable.FillColor = colorlist;
                    shapeDrawable.SetColorFilter(new PorterDuffColorFilter(Color.ParseColor("#72246C"), PorterDuff.Mode.SrcAtop));
                    datetext.Background = shapeDrawable;
                }
                else
                {
                    // When child 1 is not the edit text, child 2 is cast to ViewGroup, which
                    // throws if it is some other view.
                    var forward = (ViewGroup)root1.GetChildAt(2);
                    forward.SetBackgroundColor(Color.Transparent);
                }

                calendarReplaced = false;
            }
            else
            {
                if (!calendarReplaced)
                {
                    // The flag is set before the posted action runs, so layout changes fired while
                    // it is pending do not post it again. Each CommitNow applies its step at once,
                    // so the detach takes effect before the attach.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        frame.LayoutParameters.Height = originalHeight;
                        var frag = datePicker.ChildFragmentManager.FindFragmentById(Resource.Id.mtrl_calendar_frame);
                        var trans = datePicker.ChildFragmentManager.BeginTransaction();
                        trans.Detach(frag);
                        trans.CommitNow();
                        trans.Attach(frag);
                        trans.CommitNow();
                    });
                    calendarReplaced = true;
                }
            }

        }
    }


    /// <summary>
    /// Accepts dates inside an inclusive millisecond range; with min 100 and max 200, the values
    /// 100 and 200 pass and 201 fails.
    /// </summary>
    public class RangeValidator : Object, CalendarConstraints.IDateValidator
    {
        private readonly long minDate;
        private readonly long maxDate;

        public RangeValidator(long minDate, long maxDate)
        {
            this.minDate = minDate;
            this.maxDate = maxDate;
        }

        /// <summary>
        /// Reads the two values in the order WriteToParcel writes them, so that order must stay the
        /// same in both places.
        /// </summary>
        public RangeValidator(Parcel parcel)
        {
            minDate = parcel.ReadLong();
            maxDate = parcel.ReadLong();
        }

        public int DescribeContents()
        {
            return 0;
        }

        public bool IsValid(long p0)
        {
            return minDate <= p0 && maxDate >= p0;
        }

        public void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
        {
            dest.WriteLong(minDate);
            dest.WriteLong(maxDate);
        }
    }
}
