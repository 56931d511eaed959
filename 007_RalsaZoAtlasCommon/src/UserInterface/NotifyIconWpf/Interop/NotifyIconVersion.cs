namespace RalsaZo.Atlas.Common.UserInterface.NotifyIconWpf.Interop
{
    /// <summary>
    /// Defines the valid elements for the NotificationIconData structure
    /// </summary>
    public enum NotifyIconVersion
    {
        /// <summary>
        /// Win95
        /// </summary>
        Win95 = 0,

        /// <summary>
        /// Win2000
        /// </summary>
        Win2000 = 3,

        /// <summary>
        /// Vista
        /// </summary>
        Vista = 4
    }
}
