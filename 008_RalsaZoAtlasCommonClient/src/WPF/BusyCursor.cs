/*
 * Shows the wait cursor application-wide from construction until Dispose resets
 * Mouse.OverrideCursor to null.
 */
using System;
using System.Windows.Input;

namespace RalsaZo.Atlas.CommonClient.WPF
{
    public class BusyCursor : IDisposable
    {
        public BusyCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = null;
        }
    }
}
