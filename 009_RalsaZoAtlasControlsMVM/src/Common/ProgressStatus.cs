/*
 * Throttles progress updates for long loops. Each ReportAsync call counts one item, but the
 * ProgressViewModel is refreshed only when an IntervalTimer of 100 has elapsed. CreateStatus picks
 * the developer variant when the controller's state is in developer mode. That variant adds rate
 * and memory figures to the subtitle, and forces garbage collection on a longer interval and on
 * completion. Both variants replace the view model's SubtitleCallback with one that shows the
 * remaining-time estimate from ProgressStats.
 */
using RalsaZo.Atlas.Controls.MVM.Common.Utilities;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public abstract class ProgressStatusBase
    {
        public abstract Task ReportAsync(ProgressViewModel progress);
        public abstract void OnCompleted();

        public static ProgressStatusBase CreateStatus(IAtlasController atlas, int total)
        {
            if (atlas.State.IsDeveloperMode)
                return new ProgressStatusDev(total);
            return new ProgressStatusLive(total);
        }
    }

    public class ProgressStatusLive : ProgressStatusBase
    {
        readonly IntervalTimer _interval;
        int _count;
        private readonly int _total;
        readonly ProgressStats _stats;

        public ProgressStatusLive(int count)
        {
            _interval = new IntervalTimer(100);
            // The constructor parameter is the total number of items; _count starts at zero and
            // grows by one on each report.
            this._total = count;
            this._count = 0;
            this._stats = new ProgressStats();
        }

        public async override Task ReportAsync(ProgressViewModel progress)
        {
            _count++;
            if (_interval.Elapsed())
            {
                progress.SubtitleCallback = (current, total) =>
                {
                    // current is the one-based Current that the view model passes in, and the
                    // discarded output is the rate.
                    _stats.Elapsed(current, total, out _, out var remaining);
                    return $"{current:N0} / {this._total:N0} | remaining: {remaining:N2}s";
                };
                await progress.ReportAsync(this._count - 1, this._total);
            }
        }

        public override void OnCompleted()
        {

        }
    }

    public class ProgressStatusDev : ProgressStatusBase
    {
        readonly IntervalTimer _interval;
        readonly IntervalTimer _gcInterval;
        int _count;
        readonly double _startMem;
        private readonly int _total;
        readonly ProgressStats _stats;

        public ProgressStatusDev(int count)
        {
            _interval = new IntervalTimer(100);
            _gcInterval = new IntervalTimer(5000);
            this._total = count;
            this._count = 0;
            this._startMem = GetMemory();
            this._stats = new ProgressStats();
        }

        /// <summary>
        /// Working set in megabytes: the byte count divided by 1024 twice.
        /// </summary>
        double GetMemory() => Process.GetCurrentProcess().WorkingSet64 / 1024f / 1024;
        public async override Task ReportAsync(ProgressViewModel progress)
        {
            _count++;
            // Forced collection runs on its own timer of 5000, separate from the display timer of
            // 100, so it does not happen on every refresh.
            if (_gcInterval.Elapsed())
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            if (_interval.Elapsed())
            {
                progress.SubtitleCallback = (current, total) =>
                {
                    var mem = GetMemory();
                    var memD = mem - this._startMem;
                    _stats.Elapsed(current, total, out var rate, out var remaining);
                    return $"{current:N0} / {this._total:N0} | rate: {rate:N0}/s | remaining: {remaining:N2}s | start mem: {this._startMem:N2}MB | mem: {mem:N2}MB | delta mem: {memD:N2}MB";
                };
                await progress.ReportAsync(this._count - 1, this._total);
            }
        }

        public override void OnCompleted()
        {
            // A final forced collection runs once the loop has finished.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
