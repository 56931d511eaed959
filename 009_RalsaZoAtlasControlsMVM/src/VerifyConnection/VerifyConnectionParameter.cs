/*
 * Collects the query connection items to check, a flag that forces the dialog, and the callbacks a
 * verification run reports through. Settings are chained: each On... method and AlwaysShowDialog
 * stores its value and returns the same instance. VerifyConnectionViewModel.VerifyConnections
 * reads everything once, at the start of a run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections;

namespace RalsaZo.Atlas.Controls.MVM.VerifyConnection
{
    public class VerifyConnectionParameter
    {
        public IEnumerable<IReplaceQueryConnections> ConnectionItems { get; }

        /// <summary>
        ///     This constructor will allows verification connection before loading the query
        /// </summary>
        public VerifyConnectionParameter(IEnumerable<IReplaceQueryConnections> connectionItems)
        {
            ConnectionItems = connectionItems;
            // Starts with a no-op so the verified callback is set even when the caller chains no
            // OnConnectionsVerified; a later call replaces it rather than adding to it.
            OnConnectionsVerified(_ => { });
        }


        /// <summary>
        ///     This constructor won't consider the current state of the query
        ///     Use this constructor if you don't want to consider current the datasource and connection
        /// </summary>
        public VerifyConnectionParameter(IEnumerable<IQuery> queryItems)
        {
            var builder = new ReplaceConnectionBuilder();
            // The query is deferred, so BuildForQuery runs on each enumeration of ConnectionItems,
            // not here; null queries are dropped before building.
            ConnectionItems = queryItems
                .Where(query => query != null)
                .Select(item => builder.BuildForQuery(item, new NullReplaceQuerySaveManager()));
            OnConnectionsVerified(_ => { });
        }

        /// <summary>
        /// Works like the query constructor but passes the caller's save manager to each built item
        /// instead of NullReplaceQuerySaveManager.
        /// </summary>
        public static VerifyConnectionParameter Create(IEnumerable<IQuery> queryItems, IReplaceQuerySaveManager saveManager)
        {
            var builder = new ReplaceConnectionBuilder();
            return new VerifyConnectionParameter(
                queryItems
                    .Where(query => query != null)
                    .Select(item => builder.BuildForQuery(item, saveManager)));
        }

        /// <summary>
        /// False unless AlwaysShowDialog(true) is called; when true, the dialog is requested even
        /// if every connection already matches.
        /// </summary>
        public bool IsAlwaysShowDialog { get; private set; }

        /// <summary>
        ///     Callback when connections verified
        ///     WILL BE CALLED even without replacing
        /// </summary>
        public Action<bool> ConnectionsVerifiedCallback { get; private set; }

        /// <summary>
        ///     Callback when connection replaced. Also can be used to save data to queries
        /// </summary>
        public Action<IList<ReplaceConnectionParameter>> ConnectionsReplacedCallback { get; private set; }

        /// <summary>
        ///     Callback when need to fix connecctions
        /// </summary>
        public Action<VerifyConnectionViewModel> FixConnectionCallback { get; private set; }

        public VerifyConnectionParameter OnConnectionsVerified(Action<bool> onVerified)
        {
            ConnectionsVerifiedCallback = onVerified;
            return this;
        }

        /// <summary>
        /// Receives one ReplaceConnectionParameter per original name that was actually remapped; it
        /// is only called after the user confirms a replacement.
        /// </summary>
        public VerifyConnectionParameter OnConnectionsReplaced(
            Action<IList<ReplaceConnectionParameter>> onReplaced)
        {
            ConnectionsReplacedCallback = onReplaced;
            return this;
        }

        public VerifyConnectionParameter OnNeedToFixConnection(Action<VerifyConnectionViewModel> fixCallback)
        {
            FixConnectionCallback = fixCallback;
            return this;
        }

        /// <summary>
        /// If always show dialog, we will skip invoke callback when table opened
        /// </summary>
        public VerifyConnectionParameter AlwaysShowDialog(bool value)
        {
            IsAlwaysShowDialog = value;
            return this;
        }
    }
}
