/*
 * Holds one dashboard pane's displayed content, title, rename state and error text. Assigning
 * content moves the content's logical-parent link onto this pane, and the first content assigned
 * to an untitled pane gives the pane that content's Id as its title. Messages coming up from the
 * content are stamped with this pane when they report a content change, then passed to the parent
 * node.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Projects.Messages;
using RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Containers
{
    public class DashboardPaneViewModel : ViewModelBase, IContentContainer
    {
        private ContentViewModelBase _displayedContent;

        public string PaneId { get; set; }

        public ContentViewModelBase DisplayedContent
        {
            get => _displayedContent;
            set
            {
                // The old content is unlinked even when the same object is assigned again; it is
                // then relinked below.
                var oldContent = _displayedContent;

                if (oldContent != null)
                {
                    NodeHelper.UnlinkLogicalParent(oldContent);
                }

                Set(() => DisplayedContent, ref _displayedContent, value);

                // Only the first content assigned to an untitled pane supplies a title. Replacing
                // content later never renames the pane.
                if (string.IsNullOrEmpty(Title) && oldContent == null)
                {
                    var content = DisplayedContent;
                    if (content != null)
                        Title = content.Id;
                }

                if (value != null)
                {
                    NodeHelper.LinkLogicalParent(value, this);
                }
            }
        }


        private bool _isInRenameMode;


        public bool IsInRenameMode
        {
            get { return _isInRenameMode; }
            set
            {
                Set(() => IsInRenameMode, ref _isInRenameMode, value);
            }
        }

        private string _title;

        public string Title
        {
            get => _title;
            set => Set(() => Title, ref _title, value);
        }

        private string _error;

        public string Error
        {
            get => _error;
            set => Set(() => Error, ref _error, value);
        }

        public INode LogicalParent { get; set; }

        public DashboardPaneViewModel()
        {
        }

        public void Handle(INodeMessage message)
        {
            // A content-change message is stamped with this pane before it is forwarded, so
            // handlers higher up know which container changed.
            if (message is ContainerContentChanged)
            {
                ((ContainerContentChanged)message).Container = this;
            }

            NodeHelper.ParentHandle(this, message);
        }
    }
}
