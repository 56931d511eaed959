namespace RalsaZo.Atlas.Common.UserInterface.NotifyIconWpf.Interop
{
    /// <summary>
    /// The icon values 0 to 4 sit below bit 0x10, so one icon can be combined with the higher bits.
    /// For example, Warning | NoSound is 0x12.
    /// </summary>
    public enum BalloonFlags
    {
        /// <summary>
        /// No icon.
        /// </summary>
        None,

        /// <summary>
        /// An information icon.
        /// </summary>
        Info,

        /// <summary>
        /// A warning icon.
        /// </summary>
        Warning,

        /// <summary>
        /// An error icon.
        /// </summary>
        Error,

        /// <summary>
        /// A custom icon.
        /// </summary>
        User,

        /// <summary>
        /// Disables the sound. Windows XP or later.
        /// </summary>
        NoSound = 0x10,

        /// <summary>
        /// Uses the icon with large dimensions for the balloon tooltip. Windows XP or later.
        /// </summary>
        LargeIcon = 0x20,

        /// <summary>
        /// The notification should not be displayed if the user is in quiet mode. Windows 7 or later.
        /// </summary>
        RespectQuietTime = 0x80
    }
}
