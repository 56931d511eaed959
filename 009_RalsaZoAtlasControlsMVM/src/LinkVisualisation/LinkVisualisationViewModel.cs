/*
 * The query visualisation window: a diagram with one QueryNode per server query (its tables as
 * children) and one link from each query a relation joins from to the query it joins to. Editing a
 * node opens its link builder and then redraws the diagram.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace RalsaZo.Atlas.Controls.MVM.LinkVisualisation
{
    public class LinkVisualisationViewModel : ViewModelBase, IQueryNodeCallback
    {
        private ILinkVisualisationView _view;

        public LinkVisualisationViewModel(IAtlasController atlas, ClientQueryVM queryVm, ILinkVisualisationCallback callback)
        {
            Atlas = atlas;
            QueryVm = queryVm;
            Callback = callback;
            Build();
        }

        private IAtlasController Atlas { get; }

        private ClientQueryVM QueryVm { get; }

        private ILinkVisualisationCallback Callback { get; }

        public ObservableGraphSourceBase<QueryNode, LinkViewModelBase<QueryNode>> Graph { get; } =
            new ObservableGraphSourceBase<QueryNode, LinkViewModelBase<QueryNode>>();

        /// <summary>
        /// Set by the view; the diagram is laid out as soon as it is known and after each rebuild.
        /// </summary>
        public ILinkVisualisationView View
        {
            get { return _view; }
            set
            {
                _view = value;
                _view?.AutoLayout();
            }
        }

        private void Build()
        {
            Graph.InternalLinks.Clear();
            Graph.InternalItems.Clear();
            var builders = Callback.GetLinkBuilders();
            var nodes = new Dictionary<ServerQueryVM, QueryNode>();
            foreach (var serverQuery in QueryVm.MasterQueryVms.SelectMany(master => master.ServerQueryVms))
            {
                var builder = builders.FirstOrDefault(item => item.TargetServerQueryVm == serverQuery);
                var node = new QueryNode(serverQuery, builder, this) { IsBrokenLink = builder != null && !builder.AreLinksValid };
                foreach (var table in serverQuery.DataSources)
                    node.AddItem(new TableNode(table, Atlas.State));
                nodes[serverQuery] = node;
                Graph.AddNode(node);
            }

            foreach (var builder in builders.Where(item => item.TargetServerQueryVm != null && nodes.ContainsKey(item.TargetServerQueryVm)))
            {
                var sources = builder.FieldJoins.Select(join => join.FieldJoin.SourceField?.ServerQueryVm)
                    .Where(source => source != null && nodes.ContainsKey(source)).Distinct();
                foreach (var source in sources)
                    Graph.AddLink(new LinkViewModelBase<QueryNode>(nodes[source], nodes[builder.TargetServerQueryVm]));
            }

            _view?.AutoLayout();
        }

        public void OnEdit(QueryNode node)
        {
            if (node.LinkBuilder == null) return;
            try
            {
                Atlas.View.ShowPopup(ShowDialogParameter.CreateWindow(node.LinkBuilder).SetTitle("Edit Link"));
                Build();
            }
            catch (System.Exception exception)
            {
                Atlas.ShowErrorMessage("Failed to edit link", exception);
            }
        }
    }
}
