/*
 * Mouse actions that open the popup, singly or combined, up to All.
 */
namespace RalsaZo.Atlas.Common.UserInterface.NotifyIconWpf
{
    public enum PopupActivationMode
    {
        LeftClick,
        RightClick,
        DoubleClick,
        LeftOrRightClick,
        LeftOrDoubleClick,
        MiddleClick,
        All
    }
}
