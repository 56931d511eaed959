using System.Threading.Tasks;
using System.Windows.Threading;

namespace RalsaZo.Atlas.CommonClient.WPF.Utils
{
    public static class DispatcherHelperExt
    {
        /// <summary>
        /// Yields to the current dispatcher at background priority, so pending rendering and input
        /// are processed before the caller continues.
        /// </summary>
        public static async Task DoEventsAsync()
        {
            await Dispatcher.Yield(DispatcherPriority.Background);
        }
    }
}
