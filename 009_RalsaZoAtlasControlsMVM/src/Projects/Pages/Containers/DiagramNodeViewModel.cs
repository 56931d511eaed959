/*
 * Places a content view model on a diagram node at a location, and lets the user rename that
 * content. The diagram passed to the constructor becomes the node's logical parent. Assigned
 * content is linked beneath the node so its messages arrive at Handle, which stamps
 * container-change messages with this node and passes everything up to the diagram. Renaming is
 * sent upward as a message rather than done here.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Projects.Messages;
using RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents;
using RalsaZo.Atlas.Controls.MVM.Projects.Pages.Layouts;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Extensions.ViewModels;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Containers
{
    public class DiagramNodeViewModel : NodeViewModelBase, IContentContainer
    {
        private ContentViewModelBase _displayedContent;
        public const string DisplayedContentPropertyName = "DisplayedContent";

        public DiagramNodeViewModel(DiagramViewModel diagram)
        {
            // Only the property is set here; no NodeHelper call is made, so the diagram is treated
            // as parent without being linked through the helper.
            LogicalParent = diagram;
        }

        public ContentViewModelBase DisplayedContent
        {
            get { return _displayedContent; }
            set
            {
                // Reassigning the same content does nothing. A different value unlinks the old
                // content, links the new one and raises the change under the constant name.
                if (_displayedContent != value)
                {
                    if (_displayedContent != null)
                    {
                        NodeHelper.UnlinkLogicalParent(_displayedContent);
                    }

                    _displayedContent = value;

                    if (_displayedContent != null)
                    {
                        NodeHelper.LinkLogicalParent(_displayedContent, this);
                    }

                    OnPropertyChanged(DisplayedContentPropertyName);
                }

            }
        }

        private string _error;
        public string Error
        {
            get => _error;
            set
            {
                // Error and Location raise a change on every assignment, including assignments of
                // an equal value.
                _error = value;
                OnPropertyChanged(() => Error);
            }
        }

        public Point Location
        {
            get => _location;
            set
            {
                _location = value;
                OnPropertyChanged(() => Location);
            }
        }

        public INode LogicalParent { get; set; }


        /// <summary>
        ///     Create a command for renaming the displayed content
        /// </summary>
        public RelayCommand<string> RenameCommand => new RelayCommand<string>(newName =>
        {
            try
            {
                // The rename is sent upward with the content's current Id and the new name.
                // Raising DisplayedContent afterwards makes bindings re-read the content, for
                // example its Id. Any exception is logged and not rethrown, so a failed rename
                // leaves the UI unchanged.
                Handle(new RenameContainerMessage(this, DisplayedContent.Id, newName));
                OnPropertyChanged(() => DisplayedContent);
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Unexpected exception when renaming content id", e, AtlasEventLog.EventType.Error);
            }
        });

        private bool _isInRenameMode;
        private Point _location;

        public bool IsInRenameMode
        {
            get { return _isInRenameMode; }
            set
            {
                _isInRenameMode = value;
                OnPropertyChanged(() => IsInRenameMode);
            }
        }

        public RelayCommand ToggleRenameCommand => new RelayCommand(() =>
        {
            IsInRenameMode = true;
        });

        public void Handle(INodeMessage message)
        {
            // Content-change messages are stamped with this node before being forwarded to the
            // parent.
            if (message is ContainerContentChanged)
            {
                ((ContainerContentChanged)message).Container = this;
            }

            NodeHelper.ParentHandle(this, message);
        }
    }
}
