using System;

namespace RalsaZo.Atlas.Common.Utils
{
    //<summary>An action that can be disposed. When disposed, the action is invoked.</summary>
    public class DisposableAction : IDisposable
    {
        /// <summary>
        /// Runs the action on the first successful Dispose only.
        /// </summary>
        private readonly Action _action;
        private bool _isDisposed;

        //<summary>Creates new DisposableAction that runs given action upon disposal.</summary>
        //<param name="action">Action to be run when disposed. May not be null.</param>
        public DisposableAction(Action action)
        {
            _action = action ?? throw new ArgumentException("action argument cannot be null");
        }

        //<summary>Invokes the action.</summary>
        public void Dispose()
        {
            // The flag is set only after the action returns. If the action throws, a later Dispose
            // runs it again.
            if (_isDisposed) return;
            _action();
            _isDisposed = true;
        }
    }
}
