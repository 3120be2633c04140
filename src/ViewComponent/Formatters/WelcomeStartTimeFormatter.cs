using System;
using System.Globalization;
using System.Windows.Data;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;

namespace CydaRel.Tracker.Windows.ViewComponent.Formatters
{
    /// <summary>
    /// Converts a TimeSummaryAppEntity into the start-time text; the "ValueOnly" parameter
    /// (case-insensitive) drops the "Start Time : " label and shows only the time.
    /// </summary>
    public class WelcomeStartTimeFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var valueOnly = parameter is string param && string.Equals(param, "ValueOnly", StringComparison.OrdinalIgnoreCase);

            if (value is TimeSummaryAppEntity timeSummaryAppEntity)
            {
                // Check the StartDateTimeEntity
                if (timeSummaryAppEntity.StartDateTimeEntity == null)
                {
                    // A summary without a start entity means the day has not begun, so show the
                    // placeholder rather than a time.
                    return valueOnly ? "--:--" : "Start Time : Not yet started";
                }
                else
                {
                    // Return the formatted local start time

                    var formattedStartTime = (timeSummaryAppEntity.StartDateTimeEntity
                        .RunningDateTime).ToLocalTime().ToString("hh:mm tt");
                    // The "hh:mm tt" format gives a 12-hour clock with an AM/PM marker, for
                    // example 09:05 AM.
                    return valueOnly ? formattedStartTime : $"Start Time : {formattedStartTime}";
                }
            }
            // Fallback if value is not of expected types
            return valueOnly ? "--:--" : "Start Time : Not yet started";
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TwoWay binding is not required, unidirectional only, this function will not be invoked.
            return null;
        }
    }
}
