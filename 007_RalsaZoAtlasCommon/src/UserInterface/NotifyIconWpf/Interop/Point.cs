/*
 * Integer X and Y coordinate pair, with fields in declared order for interop.
 */
namespace RalsaZo.Atlas.Common.UserInterface.NotifyIconWpf.Interop
{
    public struct Point
    {
        public int X;

        public int Y;
    }
}
