/*
 * Converts between a join mode and its wrapper for WPF bindings. Convert yields null for any value
 * that is not a join mode. ConvertBack returns Inner for anything other than a wrapper, including
 * null. As a markup extension it returns one shared instance, created the first time it is
 * requested.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    /// <summary>
    ///     Class that converts from DataSourceJoinMode to view model class and back.
    /// </summary>
    public class DataSourceJoinModeViewModelConverter : MarkupExtension, IValueConverter
    {
        #region Private Fields

        private static DataSourceJoinModeViewModelConverter _instance;

        #endregion Private Fields

        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is RalsaZo.Atlas.Common.PCL.DataSourceJoinMode)
            {
                return DataSourceJoinModeViewModel.GetValue((Atlas.Common.PCL.DataSourceJoinMode)value);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DataSourceJoinModeViewModel)
            {
                return (value as DataSourceJoinModeViewModel).Value;
            }

            return RalsaZo.Atlas.Common.PCL.DataSourceJoinMode.InnerJoin;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Holds no per-binding state, so a single instance can be reused by every binding.
            return _instance ?? (_instance = new DataSourceJoinModeViewModelConverter());
        }

        #endregion Public Methods
    }
}
