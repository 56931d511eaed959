/*
 * Keeps a two-level list of link builders for the loaded query: one group per master query, and
 * inside it one builder per server query that has a relation. The list is rebuilt whenever the
 * master queries or their output fields change, and HasLinks, IsVisible and AreLinksValid are
 * raised again so bindings refresh. LoadQuery must run before validation, the visualisation
 * command or GetLinkBuilders are used, since they all read QueryVm. CalculationNode sends its
 * commands to its callback, and ConnectionGroup.SampleBuilder builds design-time sample data step
 * by step, handing each finished filter group back to its parent builder.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.LinkVisualisation;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldSelector;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.Generic;
using Telerik.Windows.Controls.Diagrams;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
    public class LinkInspectorViewModel : ViewModelBase, IInspectorTabValidation, ILinkVisualisationCallback, IInspectorTabItem
    {
        /// <summary>
        /// The same collection instance lives as long as the view model; rebuilding clears and
        /// refills it, so bindings and the handler attached in the constructor stay in place.
        /// </summary>
        private readonly ObservableCollection<MasterQueryVmLinkBuilderViewModel> _masterQueryVmLinks =
            new ObservableCollection<MasterQueryVmLinkBuilderViewModel>();

        public LinkInspectorViewModel(InspectorViewModel inspector, IAtlasController atlas)
        {
            Inspector = inspector;
            Atlas = atlas;
            Validation = new InspectorValidation(InnerValidate);
            // CollectionChangedEventManager is a WPF weak event manager, so the subscription does
            // not keep this view model alive through the collection.
            CollectionChangedEventManager.AddHandler(MasterQueryVmLinks, OnLinksChanged);
        }

        /// <summary>
        /// Any change to the groups, including the Clear at the start of a rebuild, raises HasLinks
        /// and IsVisible again because both are computed from the groups.
        /// </summary>
        private void OnLinksChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => HasLinks);
            RaisePropertyChanged(() => IsVisible);
        }

        private InspectorViewModel Inspector { get; set; }
        public IAtlasController Atlas { get; set; }

        public override void Cleanup()
        {
            // QueryVm is null until the first LoadQuery, so there are no query handlers to detach
            // before then.
            if (QueryVm != null)
            {
                CollectionChangedEventManager.RemoveHandler(QueryVm.MasterQueryVms, OnMasterQueriesChanged);
                foreach (var masterQuery in QueryVm.MasterQueryVms)
                    CollectionChangedEventManager.RemoveHandler(masterQuery.OutputFields, OnOutputFieldsChanged);
                PropertyChangedEventManager.RemoveHandler(QueryVm, OnLinksValidityChanged, GetPropertyName(() => QueryVm.AreLinksValid));
            }

            CollectionChangedEventManager.RemoveHandler(MasterQueryVmLinks, OnLinksChanged);
        }

        /// <summary>
        /// A group whose Links is null counts as empty, because the lifted comparison null &gt; 0
        /// is false.
        /// </summary>
        public bool HasLinks => MasterQueryVmLinks.FirstOrDefault(m => m.Links?.Count > 0) != null;

        public string Title => AtlasLabel.Instance.Links;

        public InspectorValidation Validation { get; }

        /// <summary>
        /// Any exception from the check is caught and reported as an issue carrying its message, so
        /// the links are not taken as valid.
        /// </summary>
        private List<string> InnerValidate()
        {
            try
            {
                return ClientQueryVMValidation.CheckLinkIssues(QueryVm, Atlas);
            }
            catch (Exception ex)
            {
                return new List<string> { ex.Message };
            }
        }

        #region Links

        private void OnOutputFieldsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RebuildLinks(QueryVm);
        }

        #endregion

        public ClientQueryVM QueryVm { get; private set; }

        public ObservableCollection<MasterQueryVmLinkBuilderViewModel> MasterQueryVmLinks => _masterQueryVmLinks;
        /// <summary>
        /// True only when every builder in every group is valid; with no builders at all, All
        /// returns true.
        /// </summary>
        public bool AreLinksValid => MasterQueryVmLinks.SelectMany(m => m.Links).All(link => link.AreLinksValid);

        public void LoadQuery(ClientQueryVM queryVm)
        {
            // Cleanup works on the current QueryVm, so it must run before QueryVm is replaced, or
            // the old query's handlers would stay attached.
            Cleanup();
            CollectionChangedEventManager.AddHandler(MasterQueryVmLinks, OnLinksChanged);

            QueryVm = queryVm;
            // The handler fires only for the AreLinksValid property of the query, not for its
            // other property changes.
            PropertyChangedEventManager.AddHandler(QueryVm, OnLinksValidityChanged, GetPropertyName(() => QueryVm.AreLinksValid));
            CollectionChangedEventManager.AddHandler(QueryVm.MasterQueryVms, OnMasterQueriesChanged);
            foreach (var masterQuery in QueryVm.MasterQueryVms)
                CollectionChangedEventManager.AddHandler(masterQuery.OutputFields, OnOutputFieldsChanged);
            RebuildLinks(queryVm);
            RaisePropertyChanged(() => AreLinksValid);
            RaisePropertyChanged(() => HasLinks);
        }

        /// <summary>
        /// Each master query's handler is removed before it is added, so a master query that was
        /// already wired ends up with one handler instead of two.
        /// </summary>
        private void OnMasterQueriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var masterQuery in QueryVm.MasterQueryVms)
            {
                CollectionChangedEventManager.RemoveHandler(masterQuery.OutputFields, OnOutputFieldsChanged);
                CollectionChangedEventManager.AddHandler(masterQuery.OutputFields, OnOutputFieldsChanged);
            }

            RebuildLinks(QueryVm);
        }

        private void OnLinksValidityChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => AreLinksValid);
        }

        /// <summary>
        /// Rebuilds from scratch on every call; earlier builders are dropped, not updated.
        /// </summary>
        private void RebuildLinks(ClientQueryVM clientQueryVm)
        {
            MasterQueryVmLinks.Clear();
            foreach (var masterQueryVm in clientQueryVm.MasterQueryVms)
            {
                var masterQueryLinkBuilders = new MasterQueryVmLinkBuilderViewModel(masterQueryVm);
                MasterQueryVmLinks.Add(masterQueryLinkBuilders);

                // The link fields are copied once per master query and then filtered again for
                // each target query.
                var links = masterQueryVm.LinkFields.ToList();
                // DisplayIndex counts every server query, including skipped ones: for server
                // queries [A with no relation, B, C], B gets 2, C gets 3, and A gets no builder.
                for (var index = 0; index < masterQueryVm.ServerQueryVms.Count; index++)
                {
                    var targetQuery = masterQueryVm.ServerQueryVms[index];
                    if (targetQuery.Relation == null)
                        continue;

                    // Filter out links that use the target query
                    var filteredLinks = links.Where(link => !link.ServerQueryVm.Id.Equals(targetQuery.Id));
                    // The builder receives only the link fields of other server queries, never
                    // those of its own target.
                    var linkBuilder = new LinkBuilderViewModel(Atlas, filteredLinks.ToList(), targetQuery)
                    {
                        DisplayIndex = index + 1,
                    };
                    masterQueryLinkBuilders.Links.Add(linkBuilder);

                    // An empty property name tells WPF bindings that every property may have
                    // changed, so any change in a group refreshes all bindings on this view model.
                    foreach (var link in MasterQueryVmLinks)
                        PropertyChangedEventManager.AddHandler(link, (a, b) => RaisePropertyChanged(""), string.Empty);
                }
            }

            RaisePropertyChanged(() => AreLinksValid);
        }

        public RelayCommand ShowVisualisationCommand
        {
            get
            {
                // A new command is created each time the property is read; failures while opening
                // the window are shown as an error message instead of being thrown.
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The view model passes itself as the ILinkVisualisationCallback, so the
                        // diagram can read the builders through GetLinkBuilders.
                        var param = ShowDialogParameter.CreateWindow(new LinkVisualisationViewModel(Atlas, QueryVm, this))
                            .SetSize(800, 600)
                            .SetMaxSize(null, null)
                            .SetTitle("Query Visualisation");

                        Inspector.ShowPopup(param);
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to show visualisation", e);
                    }
                });
            }
        }

        public List<LinkBuilderViewModel> GetLinkBuilders()
        {
            // Flattens the builders of all groups in group order into one new list.
            return MasterQueryVmLinks.SelectMany(m => m.LinkBuilders).ToList();
        }

        public bool IsVisible => HasLinks;
    }

    /// <summary>
    /// The Remove, edit and rename-toggle commands pass this node to the callback or set its own
    /// state; the callback also supplies Atlas and whether the master query is the primary one.
    /// </summary>
    public class CalculationNode : ViewModelBase
    {
        public ICalculationNodeCallback Callback { get; set; }

        public CalculatedField Info { get; set; }

        public CalculationNode(ICalculationNodeCallback callback, CalculatedField info, string labelConnectionName)
        {
            Callback = callback;
            Info = info;
            LabelConnectionName = labelConnectionName;
        }

        private string LabelConnectionName { get; set; }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(() => IsSelected, ref _isSelected, value);
        }

        public RelayCommand RemoveCommand => new RelayCommand(
            () => { Callback.RemoveField(this); });

        public RelayCommand EditPropertiesCommand => new RelayCommand(
            () => { Callback.OnEditCalculatedField(this); });

        public RelayCommand ToggleRenameCommand => new RelayCommand(
            () => { IsRenamingLabel = true; });

        private bool _isRenamingLabel;

        public bool IsRenamingLabel
        {
            get => _isRenamingLabel;
            set => Set(() => IsRenamingLabel, ref _isRenamingLabel, value);
        }

        /// <summary>
        /// The command cannot run on a null or empty label; when Info is null it does nothing, and
        /// a failed rename is reported through Callback.Atlas rather than thrown.
        /// </summary>
        public RelayCommand<string> RenameCommand => new RelayCommand<string>(
            customLabel =>
            {
                try
                {
                    if (Info != null)
                        NewQueryHelper.SetCustomLabel(Info, customLabel, LabelConnectionName, Callback.Atlas.ResolveColumnLabel);
                }
                catch (Exception e)
                {
                    Callback.Atlas.ShowErrorMessage("Failed to rename column's label", e);
                }
            },
            customLabel => !string.IsNullOrEmpty(customLabel));

        /// <summary>
        /// The value is read from the callback on every get; this class raises no change
        /// notification for it.
        /// </summary>
        public System.Windows.Visibility IsPrimaryMasterQueryVisibility
        {
            get
            {
                return Callback.IsPrimaryMasterQuery ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
    }

    public class ConnectionGroup
    {
        public ServiceViewModel Service { get; set; }
        public List<ServerGroup> ServerQueries { get; set; }

        public ConnectionGroup(ServiceViewModel service)
        {
            Service = service;
            ServerQueries = new List<ServerGroup>();
        }

        /// <summary>
        /// The sample group is created in the constructor, and Apply passes it to the parent's
        /// callback.
        /// </summary>
        public class SampleBuilder<TParent>
        {
            private ConnectionGroup vm;

            public SampleBuilder(Func<ConnectionGroup, TParent> applyCallback, string connectionName)
            {
                // The sample service is always created on the MsSql platform, whatever connection
                // name is given.
                var service = ServiceBaseViewModel.CreateServiceSample(connectionName, DataPlatform.MsSql);
                vm = new ConnectionGroup(service);
                ApplyCallback = applyCallback;
            }

            public Func<ConnectionGroup, TParent> ApplyCallback { get; }

            /// <summary>
            /// Takes a table name and returns a nested FilterServerGroup builder; when that builder
            /// is applied, its group is added to ServerQueries and this builder is returned, so the
            /// chain carries on at this level.
            /// </summary>
            public IndexerCallback<FilterServerGroup.SampleBuilder<ConnectionGroup.SampleBuilder<TParent>>, string>
                AddFilterService
            {
                get
                {
                    return new IndexerCallback<FilterServerGroup.SampleBuilder<ConnectionGroup.SampleBuilder<TParent>>, string>(
                        tableName =>
                        {
                            try
                            {
                                return new FilterServerGroup.SampleBuilder<ConnectionGroup.SampleBuilder<TParent>>(
                                    filterService =>
                                    {
                                        vm.ServerQueries.Add(filterService);

                                        return this;
                                    }, tableName);
                            }
                            catch (Exception e)
                            {
                                // Errors are recorded with DesignTimeLocator and null is returned,
                                // so a design-time preview fails without throwing.
                                DesignTimeLocator.Instance.AddError(e);
                                return null;
                            }
                        });
                }
            }

            /// <summary>
            /// Each read calls ApplyCallback again with the same group instance.
            /// </summary>
            public TParent Apply => ApplyCallback(vm);
        }
    }
}
