/*
 * Fills Nodes with the tree for one snippet: connection nodes holding table nodes, or a single
 * batch root node holding step titles. Client and upload queries are first turned into view models
 * by loader objects. Each of their server queries becomes a connection node, and each data source
 * becomes a table node. Every load method except LoadQueryViewModel clears Nodes first, so the
 * tree shows one snippet at a time.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Uploads;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    public class QueryStructureViewModel : ViewModelBase
    {
        private PresentationPreviewBase _presentation;

        /// <summary>
        /// Kept readonly with no setter so a bound view keeps the same collection instance; loads
        /// change its contents, not the collection.
        /// </summary>
        private readonly ObservableCollection<NodeBase> _nodes = new ObservableCollection<NodeBase>();
        public ObservableCollection<NodeBase> Nodes { get { return _nodes; } }

        public PresentationPreviewBase Presentation
        {
            get { return _presentation; }
            set { Set(() => Presentation, ref _presentation, value); }
        }

        private void LoadPresentation(ClientQueryVM queryVm)
        {
            // Always sets the preview to null; the query view model passed in is not read.
            Presentation = null;
        }

        public void LoadClientQueryModel(ClientQuery queryModel)
        {
            var queryVm = new NewQueryStructureLoader().Load(queryModel);
            LoadClientQueryViewModel(queryVm);
        }

        public void LoadClientQueryViewModel(ClientQueryVM queryVm)
        {
            Nodes.Clear();
            // Create connection nodes
            foreach (var connection in queryVm.ServerQueryVms.GroupBy(q => q.ConnectionName))
            {
                // Server queries with the same connection name merge into one node, in order of
                // first appearance, with their data sources flattened in sequence; for example,
                // queries on A, B, A give node A with the first and third queries' tables, then
                // node B.
                ConnectionNode cnode = new ConnectionNode(connection.Key, CreateTableNodes(connection.SelectMany(con => con.DataSources)));
                Nodes.Add(cnode);
            }
            // Create Presentation
            LoadPresentation(queryVm);
        }

        /// <summary>
        /// Appends without clearing Nodes and without grouping by name, so two calls with the same
        /// connection name give two nodes.
        /// </summary>
        public void LoadQueryViewModel(ServerQueryVM serverQueryVm)
        {
            var cnode = new ConnectionNode(serverQueryVm.ConnectionName, CreateTableNodes(serverQueryVm.DataSources));
            Nodes.Add(cnode);
        }

        private static List<TableNode> CreateTableNodes(IEnumerable<NewDataSource> dataSources)
        {
            // ToList copies each data source's fields and filters at this moment, so later changes
            // to its collections do not reach the node.
            return dataSources.Select(ds => new TableNode(ds, ds.Fields.ToList(), ds.Filters.ToList())).ToList();
        }

        public void LoadUploadQuery(UploadQuery uploadQuery)
        {
            var uploadVM = new NewUploadQueryStructureLoader().Load(uploadQuery);

            Nodes.Clear();

            // Create connection nodes
            foreach (var template in uploadVM.UploadTemplates)
            {
                // Each upload template gets its own connection node, even when templates share a
                // connection name.
                var serverVm = template.ServerQueryVm;
                ConnectionNode cnode = new ConnectionNode(serverVm.ConnectionName, CreateTableNodes(serverVm.DataSources));

                Nodes.Add(cnode);
            }
        }

        public void LoadBatchTask(BatchTask batchTask)
        {
            var statementDescriptor = new BatchStatementDescriptionGenerator();
            // The whole batch becomes one root node, whose steps follow the order that
            // GetAllStatements returns.
            BatchRootNode rnode = new BatchRootNode(batchTask.GetAllStatements().Select(stat => new BatchStepNode(GenerateStepTitle(statementDescriptor, stat))).ToList());

            Nodes.Clear();
            Nodes.Add(rnode);
        }

        private static string GenerateStepTitle(BatchStatementDescriptionGenerator statementDescriptor, Statement statement)
        {
            var description = statementDescriptor.GetLabels(statement);
            // For example, name Copy with configuration Table1 gives "Copy Table1", while a null
            // or empty configuration gives just Copy.
            if (string.IsNullOrEmpty(description.Configuration))
            {
                return description.Name;
            }
            return description.Name + " " + description.Configuration;
        }
    }

    public abstract class NodeBase : ViewModelBase
    {
    }

    public class BatchRootNode : NodeBase
    {
        public List<BatchStepNode> Steps { get; set; }
        public BatchRootNode(List<BatchStepNode> steps)
        {
            Steps = steps;
        }
    }

    public class BatchStepNode
    {
        public string Title { get; set; }
        public BatchStepNode(string title)
        {
            Title = title;
        }
    }

    public class ConnectionNode : NodeBase
    {
        public string Name { get; set; }
        public List<TableNode> Tables { get; set; }
        public ConnectionNode(string name, List<TableNode> tables)
        {
            Name = name; Tables = tables;
        }
    }

    public class TableNode : NodeBase
    {
        public string Name { get; set; }
        public NewDataSource Table { get; set; }
        public List<FieldVM> Fields { get; set; }
        public List<NewFilter> Filters { get; set; }

        private bool _isSelected;

        public TableNode(NewDataSource table, List<FieldVM> fields, List<NewFilter> filters)
        {
            Name = table.DisplayLabel; Table = table; Fields = fields; Filters = filters;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(() => IsSelected, ref _isSelected, value); }
        }
    }

    public class PresentationPreviewBase : ViewModelBase
    {

    }

    public class FormulaPresentationPreview : PresentationPreviewBase
    {
        public string Formula { get; set; }
    }
}
