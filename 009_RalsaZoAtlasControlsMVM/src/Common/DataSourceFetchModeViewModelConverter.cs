/*
 * Lets a WPF binding show a fetch mode as its wrapper view model and write the chosen wrapper back
 * as the enum. Convert returns null for anything that is not a fetch mode. ConvertBack falls back
 * to OneToOne for anything other than a wrapper, including null. When used as a markup extension,
 * every use gets the same instance, which is created on first request.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    /// <summary>
    ///     Class that converts from DataSourceFetchMode to view model class and back.
    /// </summary>
    public class DataSourceFetchModeViewModelConverter : MarkupExtension, IValueConverter
    {
        #region Private Fields

        private static DataSourceFetchModeViewModelConverter _instance;

        #endregion Private Fields

        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is RalsaZo.Atlas.Common.PCL.DataSourceFetchMode)
            {
                return DataSourceFetchModeViewModel.GetValue((RalsaZo.Atlas.Common.PCL.DataSourceFetchMode)value);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DataSourceFetchModeViewModel)
            {
                return (value as DataSourceFetchModeViewModel).Value;
            }

            return RalsaZo.Atlas.Common.PCL.DataSourceFetchMode.OneToOne;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The converter keeps no per-binding state, so one shared instance can serve every
            // binding.
            return _instance ?? (_instance = new DataSourceFetchModeViewModelConverter());
        }

        #endregion Public Methods
    }
}
