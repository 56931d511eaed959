using System;

namespace RalsaZo.Atlas.CommonClient.Common.Controls.Window
{
    /// <summary>
    /// Channels a notification is sent to; several can be combined.
    /// </summary>
    [Flags]
    public enum NotificationType
    {
        StatusBar = 1,
        Balloon = 2,
        MessageBox = 4
    }

    public enum NotificationMessageType
    {
        Success,
        Error,
        Information
    }
}
