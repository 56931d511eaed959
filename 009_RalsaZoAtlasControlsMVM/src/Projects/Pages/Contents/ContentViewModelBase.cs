/*
 * Shared base for page content view models: an Id used as the stored title, a read-only flag, and
 * a logical parent to which messages are passed through Handle via NodeHelper.ParentHandle.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
    public class ContentViewModelBase : ViewModelBase, INode
    {
        private string _id;

        public string Id
        {
            // An unset id reads as "", never null.
            get { return _id ?? ""; }
            set { Set(() => Id, ref _id, value); }
        }

        public INode LogicalParent { get; set; }

        public virtual void Handle(INodeMessage message)
        {
            NodeHelper.ParentHandle(this, message);
        }

        private bool _isReadOnly;
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                Set(() => IsReadOnly, ref _isReadOnly, value);
            }
        }
    }
}
