/*
 * Acts as a WPF converter between an EditorMode and its shared EditorModeViewModel, and is also
 * usable directly as a XAML markup extension. ConvertBack returns the mode of the selected entry.
 * Any other value yields Binding.DoNothing, which leaves the binding target unchanged.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor
{
  [ValueConversion(typeof(EditorMode), typeof(EditorModeViewModel))]
  public class EditorModeViewModelConverter : MarkupExtension, IValueConverter
  {
    static EditorModeViewModelConverter _instance;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      // The converter holds no per-use state, so one lazily created instance serves every XAML
      // use.
      return _instance = _instance ?? new EditorModeViewModelConverter();
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is EditorMode)
      {
        var mode = (EditorMode)value;
        // This throws KeyNotFoundException for a mode missing from Lookup.
        return EditorModeViewModel.Lookup[mode];
      }

      return Binding.DoNothing;
    }


    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var viewModel = value as EditorModeViewModel;
      if (viewModel != null)
        return viewModel.Mode;
      return Binding.DoNothing;
    }
  }
}
