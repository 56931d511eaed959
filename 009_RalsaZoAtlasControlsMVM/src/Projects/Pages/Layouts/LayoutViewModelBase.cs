/*
 * Converts content models to content view models and back, holds the layout's selected container,
 * and turns content-level messages from child view models into container-level messages sent up
 * through the base node handling. Handle searches the containers from GetContents to find the one
 * whose displayed content raised a message. Selection changes from the SelectedItem setter and
 * from content selection messages both end in one ContainerSelectionChangedMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Projects.Pages.Containers;
using RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents;
using RalsaZo.Atlas.Controls.MVM.Projects.Messages;
using Telerik.Windows.Controls;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Layouts
{
    public abstract class LayoutViewModelBase : ViewModelNodeBase
    {
        /// <summary>
        /// Written only through SetSelectedItem, so change notification stays in one place.
        /// </summary>
        private IContentContainer _selectedItem;

        /// <summary>
        ///     Initializes the layout content
        /// </summary>
        /// <param name="layout">The layout to load.</param>
        public abstract void Load(LayoutBase layout);

        /// <summary>
        ///     Cleanups the queries.
        /// </summary>
        internal abstract void CleanupQueries();

        public abstract IEnumerable<IContentContainer> GetContents();

        public abstract IContentContainer CreateContainer();

        public abstract LayoutBase BuildModel();

        protected LayoutViewModelBase()
        {
        }

        /// <summary>
        ///     Creates corresponding view model from the given content.
        /// </summary>
        /// <param name="model">The model.</param>
        internal ContentViewModelBase ContentModelToViewModel(object model)
        {
            ContentViewModelBase contentViewModel = null;

            if (model != null)
            {
                // Types must match exactly, so a subclass of one of these content types throws
                // NotImplementedException; a null model returns null.
                if (model.GetType() == typeof(TextContent))
                    contentViewModel = TextContentViewModel.FromModel((TextContent) model);
                else if (model.GetType() == typeof(ImageContent))
                    contentViewModel = ImageContentViewModel.FromModel((ImageContent) model);
                else if (model.GetType() == typeof(PdfContent))
                    contentViewModel = PdfContentViewModel.FromModel((PdfContent) model);
                else if (model.GetType() == typeof(RtfContent))
                    contentViewModel = RtfContentViewModel.FromModel((RtfContent) model);
                else
                    throw new NotImplementedException();

                // The title becomes the view model Id, and ContentViewModelToModel copies it back,
                // so a round trip keeps the title.
                contentViewModel.Id = ((ContentBase) model).Title;
            }

            return contentViewModel;
        }

        internal static ContentBase ContentViewModelToModel(IContentContainer node)
        {
            ContentBase contentModel = null;

            // A container with no displayed content yields null; node itself must not be null.
            if (node.DisplayedContent != null)
            {
                ContentViewModelBase viewModel = node.DisplayedContent;

                if (node.DisplayedContent.GetType() == typeof(TextContentViewModel))
                    contentModel = ((TextContentViewModel) viewModel).ToModel();
                else if (node.DisplayedContent.GetType() == typeof(ImageContentViewModel))
                    contentModel = ((ImageContentViewModel) viewModel).ToModel();
                else if (node.DisplayedContent.GetType() == typeof(PdfContentViewModel))
                    contentModel = ((PdfContentViewModel) viewModel).ToModel();
                else if (node.DisplayedContent.GetType() == typeof(RtfContentViewModel))
                    contentModel = ((RtfContentViewModel) viewModel).ToModel();
                else
                    throw new NotImplementedException();

                contentModel.Title = viewModel.Id;
            }

            return contentModel;
        }

        public IContentContainer SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // The message is raised only when Set reports a real change, so assigning the
                // current value again is silent.
                if (SetSelectedItem(value))
                {
                    RaiseSelectionChanged(value);
                }
            }
        }

        private bool SetSelectedItem(IContentContainer value)
            => Set(() => SelectedItem, ref _selectedItem, value);

        /// <summary>
        /// Calls base.Handle so the message goes straight up the tree and does not pass back
        /// through this class's override.
        /// </summary>
        private void RaiseSelectionChanged(IContentContainer container)
            => base.Handle(new ContainerSelectionChangedMessage(container));

        /// <summary>
        /// ToList takes a snapshot of the removed panes before the message is sent.
        /// </summary>
        protected void CleanupQueries(IEnumerable<IContentContainer> removedPanes)
            => Handle(new ContainersDeletedMessage(removedPanes.ToList()));

        protected bool DropContainer(IContentContainer container)
        {
            var message = new DropContainerMessage(container);
            // Handlers up the tree set DropHandled on this same message object, which is read
            // after Handle returns.
            Handle(message);

            return message.DropHandled;
        }

        public override void Handle(INodeMessage message)
        {
            var valueChanged = message as ContentValueChangedMessage;
            var selectionChanged = message as ContentSelectionChangedMessage;

            if (valueChanged != null)
            {
                // If no container shows this content, the message is neither translated nor passed
                // on.
                var container = GetContents().FirstOrDefault(item => item.DisplayedContent == valueChanged.Content);
                if (container != null)
                {
                    base.Handle(new ContainerValueChangedMessage(container));
                    return;
                }
            }
            else if (selectionChanged != null)
            {
                // No match gives null, which clears the selection.
                var container = GetContents().FirstOrDefault(item => item.DisplayedContent == selectionChanged.Content);
                // SetSelectedItem is used instead of the setter so the message below is raised
                // exactly once, even when the selection did not change.
                if (SelectedItem != container)
                    SetSelectedItem(container);
                RaiseSelectionChanged(container);
                return;
            }
            else
            {
                base.Handle(message);
            }
        }
    }
}
