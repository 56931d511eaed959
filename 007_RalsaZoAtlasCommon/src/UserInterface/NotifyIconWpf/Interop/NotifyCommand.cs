namespace RalsaZo.Atlas.Common.UserInterface.NotifyIconWpf.Interop
{
    /// <summary>
    /// The message that should be sent
    /// </summary>
    public enum NotifyCommand
    {
        /// <summary>
        /// Add is zero and SetVersion is four, in declaration order.
        /// </summary>
        Add,
        
        Modify,
        
        Delete,
        
        SetFocus,
        
        /// <summary>
        /// Version 5.0 only
        /// </summary>
        SetVersion
    }
}
