/*
 * Turns a bound boolean into a frozen diagonal gradient brush for the welcome border: green while
 * working, amber otherwise. BuildGradient parses the hex colour and fades it to a darker shade of
 * itself across the brush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace CydaRel.Tracker.Windows.ViewComponent.Formatters
{
	public class WelcomeBorderBackgroundColorFormatter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			const string BREAK = "#f6b100";   // استراحت (طلایی‌تر)
			const string WORK = "#17C653";   // کار

			// Only a boxed true selects WORK; false, null or any non-bool value falls through to
			// BREAK.
			string solid = (value is bool b && b) ? WORK : BREAK;
			return BuildGradient(solid);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => null;

		private static LinearGradientBrush BuildGradient(string hex)
		{
			Color baseColor;
			// If the hex cannot be parsed, the colour becomes Transparent, and the darkened stop
			// is then transparent too.
			try { baseColor = (Color)ColorConverter.ConvertFromString(hex); }
			catch { baseColor = Colors.Transparent; }

			// مشکی‌تر و بدون شفافیت (A همان آلفای رنگ پایه‌ست و ما آلفا را تغییر نمی‌دهیم)
			var dark = Color.FromArgb(baseColor.A, (byte)(baseColor.R * 0.85), (byte)(baseColor.G * 0.85), (byte)(baseColor.B * 0.85));

			var brush = new LinearGradientBrush
			{
				StartPoint = new Point(0, 0),
				EndPoint   = new Point(1, 1),
				GradientStops =
				{
					new GradientStop(baseColor, 0.0),
					new GradientStop(dark,      1.0)
				}
			};
			// Freezing makes the brush read-only, so it can be shared and used from threads other
			// than the one that created it.
			brush.Freeze();
			return brush;
		}
	}
}
