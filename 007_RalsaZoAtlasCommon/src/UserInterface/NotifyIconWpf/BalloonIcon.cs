/*
 * Icon shown in a balloon tip: none, info, warning or error.
 */
namespace RalsaZo.Atlas.Common.UserInterface.NotifyIconWpf
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }
}
