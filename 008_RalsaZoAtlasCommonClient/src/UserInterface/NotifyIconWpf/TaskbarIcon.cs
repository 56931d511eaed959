using System.Windows.Forms;

namespace RalsaZo.Atlas.Common.UserInterface.NotifyIconWpf
{
    /// <summary>
    /// Notification-area icon for WPF windows, over the Windows shell's notify icon.
    /// </summary>
    public class TaskbarIcon
    {
        private readonly NotifyIcon _notifyIcon = new NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Visible = true };

        /// <summary>
        /// BalloonIcon has the values of the shell's balloon flags None..Error, as ToolTipIcon does.
        /// </summary>
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            _notifyIcon.ShowBalloonTip(10000, title, message, (ToolTipIcon)symbol);
        }
    }
}
