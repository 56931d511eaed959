/*
 * Times an operation with a Stopwatch while also recording UTC start and end times, then turns
 * both into ProfileValue entries. Start must come first: Stop, ElapsedMilliseconds and
 * ProfileValues otherwise throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RalsaZo.Atlas.Common.Logging
{
    public class AtlasStopwatch
    {
        private Stopwatch stopwatch { get; set; }
        private DateTime StartTime { get; set; }
        private DateTime EndTime { get; set; }

        public void Start()
        {
            // Calling Start again replaces the stopwatch and start time, so measurement restarts
            // from zero.
            stopwatch = Stopwatch.StartNew();
            StartTime = DateTime.UtcNow;
        }

        public void Stop()
        {
            StartCheck();
            EndTime = DateTime.UtcNow;
            stopwatch.Stop();
        }

        public long ElapsedMilliseconds
        {
            get
            {
                StartCheck();
                return stopwatch.ElapsedMilliseconds;
            }
        }

        private void StartCheck()
        {
            if (stopwatch == null)
            {
                throw new InvalidOperationException("Must call Start() first");
            }
        }

        public List<ProfileValue> ProfileValues(List<ProfileValue> profileValues)
        {
            // Timing entries come before the caller's values and use the round-trip O format.
            // Without Stop, EndTime is still DateTime's default and the elapsed value is the live
            // running time.
            var values = new List<ProfileValue>{
                new ProfileValue(ProfileValue.ValueName.StartTime, StartTime.ToString("O")),
                new ProfileValue(ProfileValue.ValueName.EndTime, EndTime.ToString("O")),
                new ProfileValue(ProfileValue.ValueName.ElapsedMilliseconds, ElapsedMilliseconds)
            };
            values.AddRange(profileValues);
            return values;
        }
    }
}
