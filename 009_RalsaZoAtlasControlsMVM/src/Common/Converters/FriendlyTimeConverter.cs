using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace RalsaZo.Atlas.Controls.MVM.Common.Converters
{
    /// <summary>
    /// Turns a TimeSpan into short text in the largest unit that reaches one. As a markup extension
    /// it hands out one shared instance, and it converts in one direction only.
    /// </summary>
    [ValueConversion(typeof (TimeSpan), typeof (string))]
    public class FriendlyTimeConverter : MarkupExtension, IValueConverter
    {
        private static FriendlyTimeConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new FriendlyTimeConverter());
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TimeSpan)
            {
                var timeSpan = (TimeSpan) value;

                return FormatTimeSpan(timeSpan);
            }
            // Non-TimeSpan input returns Binding.DoNothing, which leaves the target value
            // unchanged.
            return Binding.DoNothing;
        }
        /// <summary>
        /// Picks the largest unit whose total is at least 1 and prints it with two decimals in the
        /// current culture. For example, 90 seconds gives TotalMinutes 1.5, so "1.50 minutes", and
        /// 36 hours gives "1.50 days". Negative spans fail every test and print in milliseconds, so
        /// minus 5 seconds gives "-5,000.00 ms" in an English culture.
        /// </summary>
        public static string FormatTimeSpan(TimeSpan timeSpan)
        {
            if (timeSpan.TotalDays >= 1)
                return string.Format("{0:N2} days", timeSpan.TotalDays);
            if (timeSpan.TotalHours >= 1)
                return string.Format("{0:N2} hours", timeSpan.TotalHours);
            if (timeSpan.TotalMinutes >= 1)
                return string.Format("{0:N2} minutes", timeSpan.TotalMinutes);
            if (timeSpan.TotalSeconds >= 1)
                return string.Format("{0:N2} seconds", timeSpan.TotalSeconds);

            return string.Format("{0:N2} ms", timeSpan.TotalMilliseconds);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always throws, so bindings that use this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
