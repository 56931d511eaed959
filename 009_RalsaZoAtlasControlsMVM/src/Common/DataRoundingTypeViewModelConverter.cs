/*
 * Converts a raw DataRoundingType into its shared DataRoundingTypeViewModel for WPF bindings, and
 * reads the value back out of one. As a markup extension it gives XAML a single instance, created
 * on first use and reused by every binding.
 */
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class DataRoundingTypeViewModelConverter : MarkupExtension, IValueConverter
    {
        private static DataRoundingTypeViewModelConverter _instance;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DataRoundingType)
            {
                // Returns the shared instance from GetValue, so a bound selector can match it
                // against the items of either list through the value-based Equals.
                return DataRoundingTypeViewModel.GetValue((DataRoundingType)value);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DataRoundingTypeViewModel)
            {
                return ((DataRoundingTypeViewModel)value).Value;
            }
            return DataRoundingType.None;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new DataRoundingTypeViewModelConverter());
        }
    }
}
