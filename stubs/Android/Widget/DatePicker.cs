// Stand-in for Mono.Android: Android.Widget.DatePicker (the chosen date kept within MinDate/MaxDate, in epoch milliseconds as Android does).
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public partial class DatePicker : FrameLayout
	{
		static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		// Android's default limits: 1 Jan 1900 to 31 Dec 2100.
		long minDate = (long)(new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc) - Epoch).TotalMilliseconds;
		long maxDate = (long)(new DateTime(2100, 12, 31, 0, 0, 0, DateTimeKind.Utc) - Epoch).TotalMilliseconds;
		DateTime date = DateTime.Today;

		public DatePicker(Context context) : base(context)
		{
			SpinnersShown = true;
			CalendarViewShown = true;
		}

		public bool SpinnersShown { get; set; }
		public bool CalendarViewShown { get; set; }

		public DateTime DateTime
		{
			get { return date; }
			set { UpdateDate(value.Year, value.Month - 1, value.Day); }
		}

		// The month is 0-based, as Android's.
		internal void UpdateDate(int year, int month, int dayOfMonth)
		{
			date = Clamp(new DateTime(year, 1, 1).AddMonths(month).AddDays(dayOfMonth - 1));
		}

		public long MinDate
		{
			get { return minDate; }
			set
			{
				minDate = value;
				if (maxDate < minDate)
					maxDate = minDate;
				date = Clamp(date);
			}
		}

		public long MaxDate
		{
			get { return maxDate; }
			set
			{
				maxDate = value;
				if (minDate > maxDate)
					minDate = maxDate;
				date = Clamp(date);
			}
		}

		// The local calendar day of an instant, as Android's Calendar in the device's time zone.
		static DateTime DayOf(long millis)
		{
			double lowest = (DateTime.MinValue.AddDays(2) - Epoch).TotalMilliseconds;
			double highest = (DateTime.MaxValue.AddDays(-2) - Epoch).TotalMilliseconds;
			double ms = Math.Max(lowest, Math.Min(highest, millis));
			return DateTime.SpecifyKind(Epoch.AddMilliseconds(ms).ToLocalTime().Date, DateTimeKind.Unspecified);
		}

		DateTime Clamp(DateTime d)
		{
			DateTime min = DayOf(minDate);
			DateTime max = DayOf(maxDate);
			d = d.Date;
			if (d < min)
				return min;
			if (d > max)
				return max;
			return d;
		}
	}
}
