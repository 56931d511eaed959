/*
 * Delegate that turns one DateTime into an array of dates.
 */
using System;

namespace RalsaZo.Atlas.Common.PCL
{
    public delegate DateTime[] ExpandDateDelegate(DateTime date);
}
