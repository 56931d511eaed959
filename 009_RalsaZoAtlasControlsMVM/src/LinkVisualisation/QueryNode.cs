/*
 * Presents a server query as a Telerik diagram container node whose children can only be TableNode
 * items, and sends edit requests back through a callback. HasRelation is read from the wrapped
 * query on each access.
 */
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldSelector;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace RalsaZo.Atlas.Controls.MVM.LinkVisualisation
{
    public class QueryNode : ContainerNodeViewModelBase<TableNode>
    {
        private bool _isBrokenLink;

        public QueryNode(ServerQueryVM serverQueryMv, LinkBuilderViewModel linkBuilder, IQueryNodeCallback callback)
        {
            ServerQueryMv = serverQueryMv;
            LinkBuilder = linkBuilder;
            Callback = callback;
        }

        public ServerQueryVM ServerQueryMv { get; set; }

        public LinkBuilderViewModel LinkBuilder { get; set; }

        public IQueryNodeCallback Callback { get; set; }

        public bool HasRelation => ServerQueryMv.Relation != null;

        public override bool AddItem(object item)
        {
            // Any item that is not a TableNode returns false before the base container sees it.
            return item is TableNode && base.AddItem(item);
        }

        public override bool RemoveItem(object item)
        {
            return item is TableNode && base.RemoveItem(item);
        }
        
        public bool IsBrokenLink
        {
            get => _isBrokenLink;
            set
            {
                // The notification is raised only when the value really changes.
                if (_isBrokenLink != value)
                {
                    _isBrokenLink = value;
                    OnPropertyChanged(() => IsBrokenLink);
                }
            }
        }

        /// <summary>
        /// A new command is made on each read; it passes this node to Callback.OnEdit, so Callback
        /// must be set before it runs.
        /// </summary>
        public RelayCommand EditCommand => new RelayCommand(() => { Callback.OnEdit(this); });
    }
}
