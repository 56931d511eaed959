/*
 * Base window that handles the system close, minimise and maximise commands itself, with a
 * minimise button visibility property collapsed by default and a default style keyed to this type.
 * When the template is applied to a window sized to its content, its position is adjusted after
 * layout so the window stays centred on its earlier bounds. CloseWindow closes at most once, using
 * a flag set by the Closed event, and reports a failing close in a message box and the event log.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Controls;
using RalsaZo.Atlas.Common;

namespace RalsaZo.Atlas.CommonClient.Common.Controls.Window
{
    public class AtlasWindow : System.Windows.Window
    {
        public static readonly DependencyProperty MinimizeButtonVisibilityProperty;

        static AtlasWindow()
        {
            MinimizeButtonVisibilityProperty = DependencyProperty.Register("MinimizeButtonVisibility", typeof(Visibility),
                typeof(AtlasWindow), new PropertyMetadata(Visibility.Collapsed));

            // Makes the window look up a theme style keyed by AtlasWindow instead of the base
            // Window style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AtlasWindow), new FrameworkPropertyMetadata(typeof(AtlasWindow)));
        }

        public AtlasWindow()
        {
            WindowState = WindowState.Normal;
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (o, c) => Close()));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, (o, c) => WindowState = WindowState.Minimized));
            // Toggles between Maximized and Normal; a minimised window is left as it is.
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, (o, c) =>
            {
                if (WindowState == WindowState.Maximized) WindowState = WindowState.Normal;
                else if (WindowState == WindowState.Normal) WindowState = WindowState.Maximized;
            }));
            Closed += (o, c) => IsClosed = true;
        }

        public Visibility MinimizeButtonVisibility
        {
            get { return (Visibility)GetValue(MinimizeButtonVisibilityProperty); }
            set { SetValue(MinimizeButtonVisibilityProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            HandleSizeToContent();
        }

        private void HandleSizeToContent()
        {
            // Captures the position and restore size, then at Loaded priority, after content
            // layout, restores the sizing mode and moves the window so its centre matches the old
            // bounds: Left 100, old width 400 and new actual width 600 give Left 0.
            if (SizeToContent == SizeToContent.WidthAndHeight)
            {
                var previousSizeToContent = SizeToContent;
                SizeToContent = SizeToContent.Manual;
                var previosTopXPosition = Left;
                var previosTopYPosition = Top;
                var previosWidth = RestoreBounds.Width;
                var previosHeight = RestoreBounds.Height;
                var previousWindowStartupLocation = WindowStartupLocation;
                SizeToContent = SizeToContent.Manual;
                Dispatcher.BeginInvoke(
                    DispatcherPriority.Loaded, new Action(() =>
                    {
                        SizeToContent = previousSizeToContent;
                        // Startup location is held at Manual while Left and Top are assigned, then
                        // put back.
                        WindowStartupLocation = WindowStartupLocation.Manual;
                        Left = previosTopXPosition + ((previosWidth - ActualWidth) / 2);
                        Top = previosTopYPosition + ((previosHeight - ActualHeight) / 2);
                        WindowStartupLocation = previousWindowStartupLocation;
                    }));
            }
        }

        private bool IsClosed { get; set; }

        public void CloseWindow()
        {
            if (!IsClosed)
            {
                try
                {
                    Close();
                }
                catch (Exception exception)
                {
                    string message = "Unexpected error when closing window.";
                    MessageBox.Show(message + "\r\n" + exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    AtlasEventLog.Write(message, exception, AtlasEventLog.EventType.Failure);
                }
            }
        }
    }
}
