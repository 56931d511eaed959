/*
 * Rate-limits repeated work: Elapsed returns true at most once per interval and restarts the
 * interval each time it does.
 */
using System;

namespace RalsaZo.Atlas.Controls.MVM.Common.Utilities
{
    public class IntervalTimer
    {
        private DateTime _lastUpdate;

        private readonly Int32 _intervalMs;

        public IntervalTimer(Int32 intervalMs) 
        {
            _intervalMs = intervalMs;
        }


        public Boolean Elapsed() 
        {
            DateTime now = DateTime.Now;
            // _lastUpdate starts at DateTime.MinValue, so the first call is true. With a 500 ms
            // interval, calls at 0, 300 and 600 ms return true, false and true, since the test is
            // strictly greater.
            bool redraw_ui = ((now - _lastUpdate).TotalMilliseconds > _intervalMs);
            if (redraw_ui) 
            {
                // Interval updates
                _lastUpdate = now;

                return true;
            }
            return false;
        }

    }
}
