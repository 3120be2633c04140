/*
 * Shows the start of the open break without using the bound value. A missing database, no matching
 * record or any exception during the query all display a dash.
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
    /// Finds the current active break's start time from all DayActivitySummaryModels in InMemoryDb
    /// where TrackerStatus == Break and EndApplicationDateTimeEntity == null, and formats it as hh:mm tt.
    /// </summary>
    public class CurrentBreakStartTimeFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var db = ApplicationUnityConfig.UnityContainer.Resolve<IInMemoryDb>();
                if (db?.DayActivitySummaryModels == null)
                    return "-";

                // With no user context, UserId is null and the user filter is off, so open breaks
                // of every user qualify.
                var userId = db.UserContextAppEntity?.UserId;
                // Dates are compared as yyyy-MM-dd strings, so only breaks whose RunningDate falls
                // on the DateTime.Today date match. A break started on an earlier date drops out
                // once the date changes.
                var today = DateTime.Today.ToString("yyyy-MM-dd");

                // If more than one open break matches, ordering by RunningDateTime descending
                // makes the most recently started one win.
                var activity = db.DayActivitySummaryModels
                    .Where(m => m.TrackerStatus == Core.ActivityComponent.Models.TrackerStatusEnum.Break && 
                               m.EndApplicationDateTimeEntity == null &&
                               m.StartApplicationDateTimeEntity != null &&
                               (!userId.HasValue || m.UserId == userId) &&
                               m.StartApplicationDateTimeEntity.RunningDate.ToString("yyyy-MM-dd") == today)
                    .OrderByDescending(m => m.StartApplicationDateTimeEntity.RunningDateTime)
                    .FirstOrDefault();

                if (activity != null)
                {
                    // hh is a 12-hour hour and tt is the current culture's AM/PM designator, so
                    // 14:05 local time shows as 02:05 PM under an English culture.
                    return activity.StartApplicationDateTimeEntity.RunningDateTime.ToLocalTime().ToString("hh:mm tt");
                }
            }
            catch
            {
                // swallow conversion errors and show "-" in UI
            }

            return "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
