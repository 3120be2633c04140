/*
 * Picks a suffix for the welcome line from the bound tracking flag and in-memory database state:
 * finished for the day, keep working, or enjoy the break.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Formatters
{
    public class WelcomeUserStatusFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                var inMemoryDb = Core.ApplicationUnityConfig.UnityContainer.Resolve<IInMemoryDb>();

                var isTrackingInProgress = (bool)value;

                // The finish check runs first, so a stopped tracker with a recorded finish time
                // never shows the break text.
                if (!isTrackingInProgress &&
                    inMemoryDb.TimeSummaryAppEntity.FinishDateTimeEntity != null)
                {
                    return ", User finished for the Day";
                }

                if (isTrackingInProgress)
                {
                    return ", Keep up the good work!";
                }

                // A stopped, unfinished tracker shows the break text only while a shift is active.
                // Otherwise, as with a null value, the result is empty.
                if (inMemoryDb.IsThereAnActiveShiftNow(null))
                {
                    return ", Enjoy the break!";
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TwoWay binding is not required, unidirectional only, this function will not be invoked.
            return null;
        }
    }
}
