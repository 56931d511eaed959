using System;

namespace RalsaZo.Atlas.CommonClient
{
    /// <summary>
    /// describes the minimum functionality of the AddIn that it is 
    /// expected to implement
    /// </summary>
    public interface IAddInIO
    {
        /// <summary>
        /// True means the user allowed fileName to be overwritten.
        /// </summary>
        bool GetOverwriteConfirmation(string fileName);
        void ShowErrorMessage(Exception exception);
    }
}
