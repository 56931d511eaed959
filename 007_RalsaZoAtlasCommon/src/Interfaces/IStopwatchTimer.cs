/*
 * Times an operation: each Start resets the elapsed time to zero, and Stop returns the time since
 * the latest Start.
 */
using System;
using System.Diagnostics;

namespace RalsaZo.Atlas.Common.Interfaces
{
    public interface IStopwatchTimer
    {
        void Start();

        TimeSpan Stop();
    }

    public class StopwatchTimer : IStopwatchTimer
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public void Start()
        {
            // Restart rather than Start, so a reused timer does not add time from earlier runs.
            _stopwatch.Restart();
        }

        public TimeSpan Stop()
        {
            _stopwatch.Stop();
            return _stopwatch.Elapsed;
        }
    }
}
