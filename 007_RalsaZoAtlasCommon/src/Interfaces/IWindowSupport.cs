namespace RalsaZo.Atlas.Common.Interfaces
{
    public interface IWindowSupport
    {
        /// <summary>
        /// Called when the window has a click on the close button. If this method returns false,
        /// the window is not closed and the close button will appear not to do anything.
        /// </summary>
        /// <returns>True if the window is allowed to close, false if the window is not allowed to close.</returns>
        bool RequestClose();

        /// <summary>
        /// paramList holds event-specific extras and arrives as an empty array when the caller
        /// passes none.
        /// </summary>
        void OnEvent(WindowEventsEnum e, object sender, params object[] paramList);
    }

    /// <summary>
    /// Kinds of window events routed through OnEvent.
    /// </summary>
    public enum WindowEventsEnum
    {
        SelectionChanged,

        WindowLoaded,

        WindowClosing,

        ItemDoubleClick,

        WindowContentRendered
    }
}
