/*
 * One-way WPF value converter that wraps a single selected item in a one-element list, so that the
 * item can be bound as an ItemsSource. A null item converts to null, and ConvertBack always throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace RalsaZo.Atlas.CommonClient.Common.About.ThirdPartyNotices.Helpers
{
    public class SelectedItemToItemsSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Convert the selected item to an items source.
            return new List<object>() { value };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
