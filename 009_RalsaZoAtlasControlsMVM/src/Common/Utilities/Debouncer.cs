/*
 * Collapses a burst of calls into one. Each Debounce call stores the latest action and restarts a
 * DispatcherTimer, and the tick runs that action once and stops the timer.
 */
using System;
using System.Windows.Threading;


namespace RalsaZo.Atlas.Controls.MVM.Common.Utilities
{
    /// <summary>
    /// 这段代码用DispatcherTimer（Windows.Threading类）把用户的一系列输入变化组合成单个更新事件。传递给Debounce()方法的Action将在延迟时间（单位为毫秒）通过后被执行，UI线程正常地在时间跨度末尾触发。如果再次有调用Debounce()方法的情况， 延迟时间就会通过来自Debounce()方法的最新操作来重置。
    /// </summary>
    public class Debouncer
    {
        public Debouncer(long ms)
        {
            // DispatcherTimer binds to the dispatcher of the constructing thread, so ticks and the
            // callback run on that thread.
            DelayTimer = new DispatcherTimer();
            DelayTimer.Interval = TimeSpan.FromMilliseconds(ms);
            DelayTimer.Tick += OnTick;
        }

        private Action Callback { get; set; }
        private DispatcherTimer DelayTimer { get; }

        private void OnTick(object sender, EventArgs e)
        {
            // Clearing RunOnNextTick and stopping the timer before the call means the action runs
            // only once per burst.
            var callback = Callback;
            if (RunOnNextTick && callback != null)
            {
                RunOnNextTick = false;
                DelayTimer.Stop();
                callback();
            }
        }

        private bool RunOnNextTick { get; set; }

        /// <summary>
        /// 只让最后一次触发耗时调用执行，其它类似重复的调用被忽略
        /// </summary>
        /// <param name="callback"></param>
        public void Debounce(Action callback)
        {
            //说明：
            //仅把RunOnNextTick设为true是不够安全的，因为在处理DispatcherTimer.Tick之前UI线程可能正在做一些其它事情，从而导致间隔被延长。为防止这种情况，每次有更新时都应该用 DispatcherTimer.Stop()和DispatcherTimer.Start()重置计时
            Callback = callback;
            // With a 300 ms delay and calls at 0, 100 and 250 ms, the timer restarts each time.
            // Only the third action runs, at about 550 ms.
            DelayTimer.Stop();
            RunOnNextTick = true;
            DelayTimer.Start();
        }
    }
}
