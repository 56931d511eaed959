/*
 * Measures wall-clock time from construction and turns a processed count into a rate per second
 * and an estimate of the time left. For example, 50 of 200 after 10 seconds gives a rate of 5 and
 * 30 seconds remaining.
 */
using System;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class ProgressStats
    {
        readonly DateTime _startTime;

        public ProgressStats()
        {
            _startTime = DateTime.Now;
        }

        public void Elapsed(int count, int total, out double rate, out double remainingSeconds)
        {
            var elapsedSeconds = (DateTime.Now - _startTime).TotalSeconds;
            rate = count / elapsedSeconds;

            var left = total - count;
            // With a count of 0 the estimate is NaN, since no time per item is known yet.
            remainingSeconds = count == 0 ? double.NaN : elapsedSeconds / count * left;
        }
    }
}
