namespace RalsaZo.Atlas.Common.UserInterface.NotifyIconWpf.Interop
{
    /// <summary>
    /// Version 5.0 only
    /// </summary>
    public enum IconState
    {
        /// <summary>
        /// Default. Show icon (belongs to stateMask, but not to state).
        /// </summary>
        Visible,

        /// <summary>
        /// Hide icon (belongs to stateMask and state).
        /// </summary>
        Hidden
    }
}
