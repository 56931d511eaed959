/*
 * Converts between an Aggregation and its wrapper for WPF bindings, as the ValueConversion
 * attribute declares. Convert returns null for anything other than an Aggregation, and it throws
 * for an Aggregation that has no wrapper. ConvertBack returns None when the value is not a
 * wrapper, including null. As a markup extension it always hands back one shared instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    /// <summary>
    ///     Class that converts from Aggregation to view model enum and back.
    /// </summary>
    [ValueConversion(typeof(Aggregation),typeof(AggregationTypeViewModel))]
    public class AggregationViewModelConverter : MarkupExtension, IValueConverter
    {
        #region Private Fields

        private static AggregationViewModelConverter _instance;

        #endregion Private Fields

        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Aggregation)
            {
                return AggregationTypeViewModel.GetValue((Aggregation)value);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AggregationTypeViewModel)
            {
                return (value as AggregationTypeViewModel).Value;
            }

            return Aggregation.None;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Created on first request and then reused, since the converter keeps no state between
            // calls.
            return _instance ?? (_instance = new AggregationViewModelConverter());
        }

        #endregion Public Methods
    }
}
