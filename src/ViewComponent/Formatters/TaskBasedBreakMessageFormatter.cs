/*
 * A WPF value converter that ignores the bound value and builds a break-start label from shared
 * in-memory state. On each conversion it resolves the in-memory database from the Unity container
 * and reads its current break details. ConvertBack always returns null, so bindings using it are
 * effectively one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Formatters
{
    public class TaskBasedBreakMessageFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var inMemory = ApplicationUnityConfig.UnityContainer.Resolve<IInMemoryDb>();

            // Null is returned when either the database or its break entity is missing, so the
            // bound text stays empty outside a break.
            if (inMemory?.TimeBreakDetailsAppEntity != null)
            {
                TimeBreakDetailsAppEntity timeBreakDetails = inMemory?.TimeBreakDetailsAppEntity;
                // The text is the fixed label followed by the stored display time, unchanged and
                // without culture formatting.
                return "Break Start Time : " + timeBreakDetails?.BreakInDisplayTime;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
