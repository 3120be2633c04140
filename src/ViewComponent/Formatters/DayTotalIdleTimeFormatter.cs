/*
 * Works like the break total, but sums Idle records for the displayed shift day from the in-memory
 * database. It falls back to 00:00:00 when data is missing, the total is not positive, or the
 * query throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Formatters
{
    /// <summary>
    /// Calculates the total idle time for the current day from all DayActivitySummaryModels in InMemoryDb
    /// where TrackerStatus == Idle, and formats it as HH:mm:ss.
    /// </summary>
    public class DayTotalIdleTimeFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var db = ApplicationUnityConfig.UnityContainer.Resolve<IInMemoryDb>();
                if (db?.DayActivitySummaryModels == null)
                    return "00:00:00";

                // When there is no user context, the user condition is skipped and idle records
                // from all users are included.
                var userId = db.UserContextAppEntity?.UserId;
                // The shift day is the displayed timesheet date, so the total follows the day the
                // sheet shows rather than the system clock.
                var shiftDay = db.TimeSummaryAppEntity?.DisplayTimeSheetDate;

                // Null TimeInMilliseconds values count as 0, so an unfinished idle record adds
                // nothing.
                var totalMs = db.DayActivitySummaryModels
                    .Where(m => m.TrackerStatus == Core.ActivityComponent.Models.TrackerStatusEnum.Idle && 
                               (!userId.HasValue || m.UserId == userId) && 
                               m.TimeSheetDate == shiftDay) // shift day filter
                    .Sum(m => m.TimeInMilliseconds ?? 0d);

                if (totalMs <= 0)
                    return "00:00:00";

                // Format as HH:mm:ss
                var ts = TimeSpan.FromMilliseconds(totalMs);
                // Fractions of a second are dropped rather than rounded, so 3,723,500 ms shows as
                // 01:02:03.
                return $"{(int)ts.TotalHours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}";
            }
            catch
            {
                // swallow conversion errors and show zeros
            }

            return "00:00:00";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
