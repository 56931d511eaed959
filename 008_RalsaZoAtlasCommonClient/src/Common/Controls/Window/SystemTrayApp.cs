/*
 * Window base for a tray-resident application: closing the window is cancelled and turned into
 * minimising, the window is shown again from the tray icon's double-click or an Open action, and
 * Exit shuts the whole application down. Failures in these handlers are logged and reported
 * through NotifyMessage, which can write to a status text block, show a balloon tip on the tray
 * icon and open a message box in one call.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.UserInterface.NotifyIconWpf;

namespace RalsaZo.Atlas.CommonClient.Common.Controls.Window
{
    public class SystemTrayApp : AtlasWindow
    {
        /// <summary>
        /// Prefix for exception notification titles; it stays null with the parameterless
        /// constructor, which makes that title just ": Exception".
        /// </summary>
        protected readonly string TITLE;

        public SystemTrayApp()
        { }

        public SystemTrayApp(string appTitle)
        {
            TITLE = appTitle;
        }

        protected TaskbarIcon NotifyIcon { get; set; }

        protected TextBlock StatusTxtBlock { get; set; }

        protected void ShowApp()
        {
            Show();
            Activate();
        }

        protected void OnNotifyIconDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowApp();
            }
            catch (Exception ex)
            {
                NotifyExceptionMessage(ex);
            }
        }

        protected void NotifyExceptionMessage(Exception ex)
        {
            AtlasEventLog.Exception(MethodBase.GetCurrentMethod().Name, ex);
            NotifyMessage($"{TITLE}: Exception", $"Unrecoverable exception occurred.{Environment.NewLine}" +
                $"The application needs to be restarted.{Environment.NewLine}" +
                $"Please contact Atlas support.{Environment.NewLine}" +
                $"{Environment.NewLine}{ex.Message}", NotificationType.Balloon | NotificationType.MessageBox);
        }

        /// <summary>
        /// Maps the message type to a balloon icon and message box image, then delivers to each
        /// channel whose flag is set, so flags can be combined. The status text and balloon are
        /// updated through the window's dispatcher; StatusTxtBlock and NotifyIcon must be assigned
        /// before those channels are requested.
        /// </summary>
        protected void NotifyMessage(string title, string message, NotificationType notificationType, NotificationMessageType messageType = NotificationMessageType.Error)
        {
            var iconLook = BalloonIcon.None;
            var messglook = MessageBoxImage.None;

            switch(messageType)
            {
                // Success shows no balloon icon but an Asterisk image in the message box; a type
                // not listed here keeps both at None.
                case NotificationMessageType.Success:
                    {
                        iconLook = BalloonIcon.None;
                        messglook = MessageBoxImage.Asterisk;
                        break;
                    }
                case NotificationMessageType.Error:
                    {
                        iconLook = BalloonIcon.Error;
                        messglook = MessageBoxImage.Hand;
                        break;
                    }
                case NotificationMessageType.Information:
                    {
                        iconLook = BalloonIcon.Info;
                        messglook = MessageBoxImage.Asterisk;
                        break;
                    }
            }

            if ((notificationType & NotificationType.StatusBar) == NotificationType.StatusBar)
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { StatusTxtBlock.Text = message; }));

            if ((notificationType & NotificationType.Balloon) == NotificationType.Balloon)
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => DisplayBalloonToolTip(title, message, iconLook)));

            // The message box is shown on the calling thread and blocks it until dismissed.
            if ((notificationType & NotificationType.MessageBox) == NotificationType.MessageBox)
            {
                MessageBox.Show(message, title, MessageBoxButton.OK, messglook);
            }
        }

        private void DisplayBalloonToolTip(string title, string message, BalloonIcon icon)
        {
            NotifyIcon.ShowBalloonTip(title, message, icon);
        }

        protected void OnOpenClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowApp();
            }
            catch (Exception ex)
            {
                NotifyExceptionMessage(ex);
            }
        }

        protected virtual void OnExitClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ShutDown();
            }
            catch (Exception ex)
            {
                NotifyExceptionMessage(ex);
            }
        }
        
        protected void ShutDown()
        {
            Application.Current.Shutdown();
        }

        protected void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Cancelling keeps the window and the app alive; the minimise is queued at
                // Background priority so it runs after the closing event has been handled.
                e.Cancel = true;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(o => { WindowState = WindowState.Minimized; return null; }), null);
            } 
            catch (Exception ex)
            {
                NotifyExceptionMessage(ex);
            }
        }
    }
}
