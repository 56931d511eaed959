/*
 * Converts between a SortOrder and its shared SortOrderViewModel for WPF bindings. As a markup
 * extension, it hands every XAML use the same converter instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    /// <summary>
    /// Convert from RalsaZo.Atlas.Common.PCL.SortOrder to SortOrderViewModel
    ///</summary>
    public class SortOrderViewModelConverter : MarkupExtension, IValueConverter
    {
        private static SortOrderViewModelConverter _instance;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SortOrder)
            {
                return SortOrderViewModel.GetValue((SortOrder)value);
            }
            // Any other input, including null, yields null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SortOrderViewModel)
                return (value as SortOrderViewModel).Value;
            // Anything other than a SortOrderViewModel converts back to SortOrder.None.
            return SortOrder.None; // should never happen
        }

        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Created on first use and reused for every later call.
            return _instance ?? (_instance = new SortOrderViewModelConverter());
        }
    }
}
