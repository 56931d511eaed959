namespace RalsaZo.Atlas.Common.UserInterface.NotifyIconWpf.Interop
{
    /// <summary>
    /// Flags for mouse events.
    /// </summary>
    public enum MouseEvent
    {
        /// <summary>
        /// The cursor is moving over the icon
        /// </summary>
        MouseMove,

        /// <summary>
        /// Right button went down over icon
        /// </summary>
        IconRightMouseDown,

        /// <summary>
        /// Left button went down over icon
        /// </summary>
        IconLeftMouseDown,

        /// <summary>
        /// Right button went up over icon
        /// </summary>
        IconRightMouseUp,

        /// <summary>
        /// Left button went up over icon
        /// </summary>
        IconLeftMouseUp,

        /// <summary>
        /// Middle button down over icon
        /// </summary>
        IconMiddleMouseDown,

        /// <summary>
        /// Middle button went up over icon
        /// </summary>
        IconMiddleMouseUp,

        /// <summary>
        /// Double left click on icon
        /// </summary>
        IconDoubleClick,

        /// <summary>
        /// Balloon ToolTip was clicked (5.0 and higher)
        /// </summary>
        BalloonToolTipClicked
    }
}
