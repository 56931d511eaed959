using System.Windows;

namespace RalsaZo.Atlas.CommonClient.Common.AttachedProperties
{
    /// <summary>
    /// Holds an attached flag that marks an element as an adorner host.
    /// </summary>
    public class AdornerHost
    {
        public AdornerHost()
        { }

        // Using a DependencyProperty as the backing store for IsAdornerHost.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsAdornerHostProperty =
            DependencyProperty.RegisterAttached("IsAdornerHost", typeof(bool), typeof(AdornerHost), new PropertyMetadata());

        /// <summary>
        /// Returns false when unset, the default of bool.
        /// </summary>
        public static bool GetIsAdornerHost(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsAdornerHostProperty);
        }

        public static void SetIsAdornerHost(DependencyObject obj, bool value)
        {
            obj.SetValue(IsAdornerHostProperty, value);
        }
    }
}
