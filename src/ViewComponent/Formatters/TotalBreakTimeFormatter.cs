using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using CydaRel.Tracker.Core.ActivityComponent.Models;

namespace CydaRel.Tracker.Windows.ViewComponent.Formatters
{
    /// <summary>
    /// Calculates the total break time from a collection of DayActivitySummaryModel
    /// and formats it as a human-readable string (e.g. "1h 30m").
    /// </summary>
    public class TotalBreakTimeFormatter : IValueConverter
    {
        /// <summary>
        /// Items that are not DayActivitySummaryModel are skipped, and null times count as zero.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Accept IEnumerable of DayActivitySummaryModel
                if (value is IEnumerable enumerable)
                {
                    var totalMs = enumerable
                        .OfType<DayActivitySummaryModel>()
                        .Sum(m => m.TimeInMilliseconds ?? 0d);

                    // A zero total shows empty text rather than "0s", unlike FormatDuration.
                    if (totalMs <= 0)
                        return string.Empty;

                    return BreakDurationFormatter.FormatDuration(totalMs);
                }
            }
            catch
            {
                // swallow conversion errors and show empty text in UI
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
