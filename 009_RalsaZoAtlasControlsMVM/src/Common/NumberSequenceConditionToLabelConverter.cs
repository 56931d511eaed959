/*
 * One-way WPF converter that shows a NumberSequenceCondition as its label and returns null for any
 * other input. As a markup extension it always hands XAML one shared instance, created on first
 * use.
 */
using RalsaZo.Atlas.Common.PCL;
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class NumberSequenceConditionToLabelConverter : MarkupExtension, IValueConverter
    {
        private static NumberSequenceConditionToLabelConverter _instance;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is NumberSequenceCondition)
            {
                return NumberSequenceConditionViewModel.GetValue((NumberSequenceCondition)value).Label;
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting a label back to a condition is not supported, so bindings that use this
            // converter must be one-way.
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new NumberSequenceConditionToLabelConverter());
        }
    }
}
