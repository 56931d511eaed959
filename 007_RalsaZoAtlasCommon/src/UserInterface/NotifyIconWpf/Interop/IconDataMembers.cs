using System;

namespace RalsaZo.Atlas.Common.UserInterface.NotifyIconWpf.Interop
{
    /// <summary>
    /// Defines the valid elements for the NotificationIconData structure
    /// </summary>
    [Flags]
    public enum IconDataMembers
    {
        /// <summary>
        /// uCallbackMessage is valid
        /// </summary>
        Message = 0x0001,

        /// <summary>
        /// uIcon is valid
        /// </summary>
        Icon = 0x0002,

        /// <summary>
        /// szTip is valid
        /// </summary>
        Tip = 0x0004,

        /// <summary>
        /// State and stateMask are valid
        /// </summary>
        State = 0x0008,

        /// <summary>
        /// szInfo, uTimeout, szInfoTitle and dwInfoFlags are valid.
        /// </summary>
        Info = 0x0010,

        /// <summary>
        /// Version 6+: The notification ID uID is valid.
        /// </summary>
        Realtime = 0x0040,

        /// <summary>
        /// Version 6+: Use the legacy tool tips.
        /// </summary>
        UseLegacyToolTips = 0x0080
    }
}
