using System;
using System.Globalization;
using System.Windows.Data;
using CydaRel.Tracker.Core.ActivityComponent.Models;

namespace CydaRel.Tracker.Windows.ViewComponent.Formatters
{
    /// <summary>
    /// Converts the TimeInMilliseconds of a DayActivitySummaryModel to a
    /// human-readable duration string like "1h 30m", "45m 12s", "2h 0m", etc.
    /// </summary>
    public class BreakDurationFormatter : IValueConverter
    {
        /// <summary>
        /// Null, non-model input or a model without TimeInMilliseconds all give empty text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Accept the activity model directly
                if (value is DayActivitySummaryModel activity)
                {
                    if (activity.TimeInMilliseconds.HasValue)
                    {
                        return FormatDuration(activity.TimeInMilliseconds.Value);
                    }
                }
            }
            catch
            {
                // Swallow any conversion errors and show empty text in UI
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Formats duration in milliseconds into a friendly string.
        /// </summary>
        internal static string FormatDuration(double ms)
        {
            // Negative durations are clamped to zero so they display as "0s".
            if (ms < 0) ms = 0;
            var ts = TimeSpan.FromMilliseconds(ms);

            // Hours come from TotalHours, so days are folded in: 90,000,000 ms (25 hours) shows
            // "25h 0m", and seconds are dropped.
            if (ts.TotalHours >= 1)
            {
                // For 1h+ show hours + minutes
                return $"{(int)ts.TotalHours}h {ts.Minutes}m";
            }

            // With 125,000 ms this gives "2m 5s".
            if (ts.TotalMinutes >= 1)
            {
                // For < 1h but >= 1m show minutes + seconds
                return $"{ts.Minutes}m {ts.Seconds}s";
            }

            // For < 1 minute, show seconds only (0s when ts.Seconds == 0)
            return $"{ts.Seconds}s";
        }
    }
}
