/*
 * Platform time and date pickers that report the choice through callbacks. The cancel callback
 * defaults to null, and the time picker defaults to 24-hour.
 */
using System;

namespace TorreVia.Common.DependancyService
{
	public interface IMaterialPickers
	{
		void ShowMaterialTimePicker(TimeSpan selectedTime, Action<TimeSpan> okcallBack, Action cancelCallBack = null, bool is24Hours = true);
		void ShowMaterialDatePicker(DateTime selectedDate, DateTime minimumDate, DateTime maximumDate, Action<DateTime> okcallBack, Action cancelCallBack = null);
	}
}
