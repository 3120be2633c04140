/*
 * Decides whether an element is shown from application state, and ignores the bound value. Each
 * call resolves the in-memory database and the tracking view model from the Unity container again,
 * so the result matches their state whenever the binding re-evaluates.
 */
using System;
using System.Windows;
using System.Windows.Data;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class InMemoryToWorkingVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var inMemoryDb = ApplicationUnityConfig.UnityContainer.Resolve<IInMemoryDb>();
            var trackingRepresentationViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();

            if (inMemoryDb != null)
            {
                // Visible needs both conditions: tracking stopped and resume options shown. For
                // example, TrackingInProgress false with AreResumeOptionsVisible true gives
                // Visible, and every other pair collapses.
                if (!inMemoryDb.TrackingInProgress && trackingRepresentationViewModel.AreResumeOptionsVisible)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is one-way only; ConvertBack is not supported.
            return null;
        }
    }
}
