/*
 * Declares a Start call paired with a Stop that returns a TimeSpan.
 */
using System;

namespace RalsaZo.Atlas.Common.Interfaces
{
    public interface IStopwatchTimer
    {
        void Start();

        TimeSpan Stop();
    }
}
