/*
 * Groups the connections used by a set of queries by name, matches each group to a live service,
 * and reports whether all of them matched. VerifyConnections is the entry point: it takes
 * callbacks from a VerifyConnectionParameter and loads the groups. It then either reports success
 * at once or hands itself to the fix callback, which shows a dialog. In the dialog, the replace
 * command maps selected groups to their chosen services, rewrites every affected query once, and
 * reports through the callbacks; cancel only closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections;
using RalsaZo.Atlas.CommonClient.WPF;

namespace RalsaZo.Atlas.Controls.MVM.VerifyConnection
{
    public class VerifyConnectionViewModel : ViewModelBase
    {
        /// <summary>
        /// List of services that valid in this system
        /// </summary>
        public List<ServiceViewModel> LiveServices { get; set; } = new List<ServiceViewModel>();


        /// <summary>
        /// A null host, as Sample uses, leaves LiveServices empty; otherwise the services are
        /// copied once, and any failure is rethrown wrapped with the original as the inner
        /// exception.
        /// </summary>
        public VerifyConnectionViewModel(IVerifyConnectionViewModelHost host)
        {
            Host = host;

            if (Host != null)
            {
                try
                {
                    //load the valid connections
                    foreach (var service in Host.GetServices().ToList())
                    {
                        LiveServices.Add(service);
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Unexpected exception while retrieving valid connections", e);
                }
            }
        }

        IVerifyConnectionViewModelHost Host { get; }

        Action<IList<ReplaceConnectionParameter>> ConnectionsReplacedCallback { get; set; }
        Action<bool> ConnectionsVerifiedCallback { get; set; }

        /// <summary>
        /// Builds one ConnectionGroup per distinct connection name, compared case-sensitively, and
        /// lists under it every query that uses the name; blank names and null items are skipped.
        /// All groups share the same LiveServices list as their ValidServices. A group is in error
        /// when its TargetServiceName is still empty after matching; for example, a name used by
        /// queries Q1 and Q2 that no service matches gives one group, holding two queries, in
        /// error.
        /// </summary>
        void LoadConnections(IEnumerable<IReplaceQueryConnections> replaceConnectionItems)
        {
            var connectionLookup = new Dictionary<string, ConnectionGroup>();

            foreach (var queryConnection in replaceConnectionItems)
            {
                if (queryConnection == null) continue;

                // One QueryItem per query is shared by every group that query uses; a query
                // listing the same name twice is added to that group twice.
                var occurrence = new QueryItem(queryConnection);
                foreach (var connection in queryConnection.GetConnections())
                {
                    var name = connection.Name;
                    if (string.IsNullOrWhiteSpace(name)) continue;

                    ConnectionGroup group;
                    if (!connectionLookup.TryGetValue(name, out group))
                    {
                        group = new ConnectionGroup(name);
                        connectionLookup[name] = group;
                        group.ValidServices = LiveServices;
                    }

                    group.Queries.Add(occurrence);
                }
            }

            var connectionItems = connectionLookup.Values.ToList();
            foreach (var connectionGroup in connectionItems)
            {
                //set the current name to the one with exacly matching connection string
                var matchedService = connectionGroup.ValidServices.Find(service =>
                    service.EqualsConnection(connectionGroup.OriginalConnectionName));
                if (matchedService != null)
                {
                    connectionGroup.TargetServiceName = matchedService.Name;
                }

                connectionGroup.IsError = string.IsNullOrEmpty(connectionGroup.TargetServiceName);
            }

            foreach (var connectionGroup in connectionItems.Where(c => c.IsError))
            {
                var connectionGroupValidService = connectionGroup.ValidServices.FirstOrDefault(service =>
                    service.EqualsConnection(connectionGroup.OriginalConnectionName));
                if (connectionGroupValidService != null)
                {
                    connectionGroup.TargetServiceName = connectionGroupValidService.Name;
                }
            }

            Connections = connectionItems;
        }

        public Action<VerifyConnectionViewModel> ShowFixConnectionCallback { private get; set; }

        public List<ConnectionGroup> Connections { get; set; }

        /// <summary>
        /// Design-time data: the null host skips service loading, so the two sample services are
        /// added to LiveServices afterwards; newServiceLookup builds a fresh set on each call.
        /// </summary>
        public static VerifyConnectionViewModel Sample
        {
            get
            {
                try
                {
                    Func<IList<ServiceViewModel>> newServiceLookup = () =>
                    {
                        var serviceLookup = new Service[]
                            {new ODataService() {InstanceName = "D365", DataPlatform = DataPlatform.OData}, new ODataService() {InstanceName = "D365 Local", DataPlatform = DataPlatform.OData}};
                        return serviceLookup.Select(item => ServiceBaseViewModel.CreateServiceSample(item.DataPlatform, item.InstanceName))
                            .ToArray();
                    };

                    var vm = new VerifyConnectionViewModel(null);
                    vm.Connections = new List<ConnectionGroup>()
                    {
                        new ConnectionGroup("localhost") {IsError = true},
                        new ConnectionGroup("localD365") {IsError = true},
                        new ConnectionGroup("Ax2012") {IsError = false, TargetServiceName = newServiceLookup()[0].Name}
                    };

                    vm.LiveServices.AddRange(newServiceLookup());
                    return vm;
                }
                catch (Exception e)
                {
                    //this is to bypass errors in the WPF preview mode, it doesn't show the exception
                    throw new Exception(e.ToString());
                }
            }
        }

        public RelayCommand ReplaceConnectionCommand
        {
            // A new command is built on each read; its CanExecute is CanReplaceConnections.
            get { return new RelayCommand(OnReplaceConnections, CanReplaceConnections); }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                // Closes without invoking any callback, so a cancelled dialog never reports the
                // verification result.
                return new RelayCommand(() =>
                {
                    CloseAction?.Invoke();
                }, () => true);
            }
        }

        /// <summary>
        /// Needs at least one selected group and no selected group that is both in error and
        /// unmatched; for example, selected groups A (ok) and B (error, unmatched) give false, and
        /// nothing selected gives false. Connections must be loaded first.
        /// </summary>
        public bool CanReplaceConnections()
        {
            bool atLeastOne = false;
            foreach (var connection in GetAllConnections())
            {
                if (!connection.IsSelected) continue;

                if (connection.IsError && !connection.IsMatched) return false;

                atLeastOne = true;
            }

            return atLeastOne;
        }

        IEnumerable<ConnectionGroup> GetAllConnections()
        {
            return Connections;
        }

        /// <summary>
        /// ReplaceLiveConnections either returns true or throws, so the dialog closes on success
        /// and stays open with an error message on failure; the busy cursor is disposed in both
        /// cases.
        /// </summary>
        public void OnReplaceConnections()
        {
            using (Host.CreateBusyCursor())
            {
                try
                {
                    if (ReplaceLiveConnections())
                    {
                        CloseAction?.Invoke();
                    }
                }
                catch (Exception e)
                {
                    Host.ShowErrorMessage("Unexpected error while replacing connections", e);
                }
            }
        }


        bool ReplaceLiveConnections()
        {
            // Keys are original connection names, matched case-sensitively as the groups are; each
            // selected, matched group whose target differs from its original name adds one entry
            // and has its error cleared.
            var replacementLookup = new Dictionary<string, string>(StringComparer.Ordinal);

            var connectionGroups = new List<ConnectionGroup>();
            foreach (ConnectionGroup connection in GetAllConnections())
            {
                if (!connection.IsSelected) continue;

                // Original and target are compared case-sensitively here, so a group skipped as
                // unchanged keeps its IsError value.
                if (!connection.IsMatched ||
                    connection.OriginalConnectionName.Equals(connection.TargetServiceName)) continue;

                connection.IsError = false;
                connectionGroups.Add(connection);

                var key = connection.OriginalConnectionName;
                var value = connection.TargetServiceName;
                replacementLookup[key] = value;
            }

            // A query used by several remapped groups appears once per group; ReplaceConnections
            // skips the repeats through IsReplaced, and the first pass already applies the whole
            // lookup. For example, Q using A and B, with A to X and B to Y, is rewritten once with
            // both pairs.
            var connectionItems = connectionGroups
                .SelectMany(item => item.Queries)
                .Select(item => item.Query);


            ReplaceConnections(Host, connectionItems, replacementLookup);

            var replacements = replacementLookup.Select(pair => new ReplaceConnectionParameter(pair.Key, pair.Value)).ToList();
            ConnectionsReplacedCallback?.Invoke(replacements);

            //report whether all connections are now free of errors
            ConnectionsVerifiedCallback?.Invoke(GetAllConnections().All(item => !item.IsError));

            return true;
        }

        /// <summary>
        /// Runs inside the host's busy scope, which is disposed at the end, and shares one visitor
        /// across items. IsReplaced stays set on the item, so an item already replaced is not
        /// changed by a later call with a different lookup.
        /// </summary>
        public static void ReplaceConnections(
            IVerifyConnectionViewModelHost host,
            IEnumerable<IReplaceQueryConnections> connectionItems,
            Dictionary<string, string> replacementLookup)
        {
            using (host.BusyAndDisableEventsScope())
            {
                var visitor = new ReplaceDataConnectionVisitor(replacementLookup);

                foreach (var connectionItem in connectionItems)
                {
                    if (connectionItem.IsReplaced) continue;

                    connectionItem.ReplaceAll(replacementLookup, visitor);
                    //mark this as already replaced
                    connectionItem.IsReplaced = true;
                }
            }
        }

        /// <summary>
        /// Invoked by CancelCommand and after a successful replace; when null, nothing closes.
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// Wires a standard run for the given queries: the fix callback opens the verify dialog,
        /// and each replacement becomes a line such as " Updated connection A to X" in an info
        /// message. The result reaches the caller only through onConnectionVerifiedCallback, since
        /// the return value of VerifyConnections is dropped.
        /// </summary>
        public static void VerifyConnection(IEnumerable<IQuery> queries, Action<bool> onConnectionVerifiedCallback, IAtlasController atlas)
        {
            var viewModel = new VerifyConnectionViewModel(new VerifyConnectionViewModelHost(atlas));
            var replaceParameter = new VerifyConnectionParameter(queries)
                .OnNeedToFixConnection(verifyViewModel =>
                {
                    atlas.ShowVerifyConnectionDialog(verifyViewModel, AtlasLabel.Instance.ManageDataSources,
                        AtlasLabel.Instance.DataSourcesInDocument);
                })
                .OnConnectionsVerified(onConnectionVerifiedCallback)
                .OnConnectionsReplaced(replacements =>
                {
                    var lines = replacements.Select(connectionItem =>
                    $" Updated connection {connectionItem.OldName} to {connectionItem.NewName}");

                    var statusMessage = string.Join("\r\n", lines);
                    atlas.View.ShowInfoMessage(statusMessage);
                })
                .AlwaysShowDialog(false);

            viewModel.VerifyConnections(replaceParameter);
        }

        /// <summary>
        /// Callbacks are stored before loading because the dialog's replace command later reports
        /// through them. With no groups, All is true, so verified(true) is reported unless the
        /// dialog is forced.
        /// </summary>
        public bool VerifyConnections(VerifyConnectionParameter option)
        {
            //apply callbacks
            ConnectionsVerifiedCallback = option.ConnectionsVerifiedCallback;
            ShowFixConnectionCallback = option.FixConnectionCallback;
            ConnectionsReplacedCallback = option.ConnectionsReplacedCallback;

            LoadConnections(option.ConnectionItems);

            // The return value is computed again after the fix callback returns, so it reflects
            // any replacement done during that call.
            var isNoError = GetAllConnections().All(connection => connection.IsError == false);

            //show the dialog if we always need to show, or if we have error
            if (option.IsAlwaysShowDialog || !isNoError)
            {
                //we don't need to call connection verified. user will decide with cancel button
                ShowFixConnectionCallback?.Invoke(this);
            }
            else
            {
                ConnectionsVerifiedCallback?.Invoke(true);
            }

            //return the verification
            return GetAllConnections().All(connection => connection.IsError == false);
        }
    }
}
