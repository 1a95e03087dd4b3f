/*
 * Bindable single entry of a weekly schedule: a day index, a start time in minutes after midnight,
 * a Mode value and preformatted countdown strings. FormattedStartTime is derived from StartTime
 * and is re-notified whenever the start changes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using TorreVia.Common.Utils;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
	public class DirectSchedulePeriod : ValidatableBase
	{
		#region Local Variables

		private string _formattedTimeUntilForVoice;
		private string _formattedTimeUntilNextPeriod;
		private short _mode;
		private short _startTime;
		private Guid _scheduleId;
		private short _dayOfWeek;
		private bool _allowDelete;

		#endregion

		#region JSON properties

		public Guid ScheduleId { get => _scheduleId; set
			{
				if (_scheduleId == value) return;
				_scheduleId = value;
				OnPropertyChanged(nameof(ScheduleId));
			}
		}
		
		/// <summary>
		/// DirectSchedule matches this against a Monday-based index, 0 for Monday through 6 for
		/// Sunday.
		/// </summary>
		public short DayOfWeek
		{
			get => _dayOfWeek;
			set
			{
				if (_dayOfWeek == value) return;
				_dayOfWeek = value;
				OnPropertyChanged(nameof(DayOfWeek));
			}
		}

		[Required]
		public short StartTime
		{
			get { return _startTime; }
			set
			{
				if (_startTime == value) return;
				SetProperty(ref _startTime, value);
				// FormattedStartTime reads StartTime, so it is raised whenever the start changes.
				RaisePropertyChanged(nameof(FormattedStartTime));
			}
		}

		[Required]
		public short Mode
		{
			get { return _mode; }
			set
			{
				if (_mode == value) return;
				SetProperty(ref _mode, value);
			}
		}

		public string FormattedStartTime
		{
			get
			{
				// Minutes become ticks from year one and TimeOfDay keeps only the time within the
				// day, e.g. 450 gives 07:30 and 1500 wraps to 01:00; a negative value makes the
				// DateTime constructor throw ArgumentOutOfRangeException.
				return new DateTime(TimeSpan.FromMinutes(StartTime).Ticks).TimeOfDay.ToDeviceFormatString();
			}
		}

		public string FormattedTimeUntilForVoice
		{
			get { return _formattedTimeUntilForVoice; }
			set
			{
				if (string.Equals(_formattedTimeUntilForVoice, value, System.StringComparison.Ordinal)) return;
				SetProperty(ref _formattedTimeUntilForVoice, value);
			}
		}

		[Required]
		public string FormattedTimeUntilNextPeriod
		{
			get { return _formattedTimeUntilNextPeriod; }
			set
			{
				if (string.Equals(_formattedTimeUntilNextPeriod, value, System.StringComparison.Ordinal)) return;
				SetProperty(ref _formattedTimeUntilNextPeriod, value);
			}
		}

		public bool AllowDelete
		{
			get => _allowDelete;
			set
			{
				if (_allowDelete == value) return;
				_allowDelete = value;
				OnPropertyChanged(nameof(AllowDelete));
			}
		}
		#endregion
	}
}
