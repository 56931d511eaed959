/*
 * Adapts IAtlasController to IVerifyConnectionViewModelHost, so the view model reaches services,
 * error display and busy scopes only through this host; Create builds a view model that uses this
 * host.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections;
using RalsaZo.Atlas.CommonClient.WPF;

namespace RalsaZo.Atlas.Controls.MVM.VerifyConnection
{
    public class VerifyConnectionViewModelHost : IVerifyConnectionViewModelHost
    {
        public VerifyConnectionViewModelHost(IAtlasController atlas)
        {
            Atlas = atlas;
        }

        IAtlasController Atlas { get; }

        public void ShowErrorMessage(string message, params Exception[] exceptions)
        {
            Atlas.View.ShowErrorMessage(message, exceptions);
        }

        public IEnumerable<ServiceViewModel> GetServices()
        {
            // Returned as is; the view model copies it into its own list once, in its constructor.
            return Atlas.Services;
        }

        public IStateScope BusyAndDisableEventsScope()
        {
            return Atlas.Core.BusyAndDisableEventsScope();
        }

        public IDisposable CreateBusyCursor()
        {
            // The caller disposes the returned object, as OnReplaceConnections does with a using
            // block.
            return new BusyCursor();
        }

        public VerifyConnectionViewModel Create()
        {
            return new VerifyConnectionViewModel(this);
        }
    }
}
