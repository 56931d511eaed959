/*
 * A single shared instance that gathers exceptions in a list. AddError stores each exception and
 * then throws it, so the caller's code stops while the list still keeps a record of every error
 * passed in.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    [ExcludeFromCodeCoverage]
    public class DesignTimeLocator
    {
        #region Public Fields

        public static DesignTimeLocator Instance { get; } = new DesignTimeLocator();
        public string Error { get; private set; }
        public List<System.Exception> Errors { get; } = new List<System.Exception>();

        #endregion Public Fields

        #region Public Methods

        public void AddError(System.Exception exception)
        {
            Errors.Add(exception);
            throw exception;
        }

        #endregion Public Methods
    }
}
