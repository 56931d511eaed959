/*
 * Defines the message objects that view models pass to each other through Handle, along with
 * IContentChanged records that describe table edits. Page messages share a base class that carries
 * the project and the page. Container and content messages carry the affected item. Some messages
 * expose settable flags that can be changed after the message is created.
 */
namespace RalsaZo.Atlas.Controls.MVM.Projects.Messages
{
    using System.Collections.Generic;
    using Common;
    using Pages;
    using Pages.Containers;
    using Pages.Contents;
    using Controls;

    /// <summary>
    /// Page may be null; for example, clearing ActivePage sends ActivePageChangedMessage with no
    /// page.
    /// </summary>
    public abstract class ProjectPageMessageBase : INodeMessage
    {
        public ProjectViewModel Project { get; set; }
        public PageViewModel Page { get; set; }

        /// <param name="page">Page related to this message (can be <c>null</c>)</param>
        public ProjectPageMessageBase(ProjectViewModel project, PageViewModel page)
        {
            Project = project;
            Page = page;
        }
    }

    /// <summary>
    /// Carries only the project. It asks for the new-page wizard and names no page yet.
    /// </summary>
    public class ProjectAddNewPageWizardMessage : INodeMessage
    {
        public ProjectViewModel Project { get; set; }
        
        public ProjectAddNewPageWizardMessage(ProjectViewModel project)
        {
            Project = project;
        }
    }

    /// <summary>
    /// Sent after the page has been added to Pages and VisiblePages and made active.
    /// </summary>
    public class ProjectAddedPageMessage : ProjectPageMessageBase
    {
        public ProjectAddedPageMessage(ProjectViewModel project, PageViewModel page)
            : base(project, page)
        { }
    }

    /// <summary>
    /// Sent after the page has been taken out of both Pages and VisiblePages, and after its queries
    /// have been cleaned up.
    /// </summary>
    public class ProjectRemovedPageMessage : ProjectPageMessageBase
    {
        public ProjectRemovedPageMessage(ProjectViewModel project, PageViewModel page)
            : base(project, page)
        { }
    }

    /// <summary>
    /// Sent after the page has left VisiblePages only; it is still in Pages and is still saved.
    /// </summary>
    public class ProjectClosedPageMessage : ProjectPageMessageBase
    {
        public ProjectClosedPageMessage(ProjectViewModel project, PageViewModel page)
            : base(project, page)
        { }
    }

    /// <summary>
    /// Sent only when ActivePage actually changes, with the new value, which may be null.
    /// </summary>
    public class ActivePageChangedMessage : ProjectPageMessageBase
    {
        public ActivePageChangedMessage(ProjectViewModel project, PageViewModel page)
            : base(project, page)
        {
        }
    }

    public class DropContainerMessage : INodeMessage
    {
        /// <summary>
        /// Starts as false and stays settable after construction, unlike Container.
        /// </summary>
        public bool DropHandled { get; set; }

        public IContentContainer Container { get; private set; }

        public DropContainerMessage(IContentContainer container)
        {
            Container = container;
        }
    }

    public class ContainerValueChangedMessage : INodeMessage
    {
        public IContentContainer Container { get; private set; }

        public ContainerValueChangedMessage(IContentContainer container)
        {
            Container = container;
        }
    }

    public class ContainersDeletedMessage : INodeMessage
    {
        /// <summary>
        /// The list is stored as given. ProjectViewModel.Handle reads it to delete the queries of
        /// the deleted containers' contents.
        /// </summary>
        public List<IContentContainer> RemovedContainers { get; private set; }

        public ContainersDeletedMessage(List<IContentContainer> removedContainers)
        {
            RemovedContainers = removedContainers;
        }
    }
    public class ContainerSelectionChangedMessage : INodeMessage
    {
        public IContentContainer Container { get; private set; }

        public ContainerSelectionChangedMessage(IContentContainer container)
        {
            Container = container;
        }
    }

    public class RenameContainerMessage : INodeMessage
    {
        /// <summary>
        /// Has no access modifier, so it is private and only OldName and NewName can be read from
        /// outside the class.
        /// </summary>
        IContentContainer Container { get; set; }
        public string OldName { get; set; }
        public string NewName { get; set; }

        public RenameContainerMessage(IContentContainer container, string oldName, string newName)
        {
            Container = container;
            OldName = oldName;
            NewName = newName;
        }
    }

    public class ContentSelectionChangedMessage : INodeMessage
    {
        public ContentViewModelBase Content { get; set; }

        public ContentSelectionChangedMessage(ContentViewModelBase content)
        {
            Content = content;
        }
    }

    public class ContentValueChangedMessage : INodeMessage
    {
        public ContentViewModelBase Content { get; set; }

        public ContentValueChangedMessage(ContentViewModelBase content)
        {
            Content = content;
        }
    }

    public class ContainerContentChanged : INodeMessage
    {
        public IContentContainer Container { get; set; }
        public IContentChanged Change { get; set; }

        /// <summary>
        /// Only Change is set here; Container stays null until it is assigned through its property.
        /// </summary>
        public ContainerContentChanged(IContentChanged change)
        {
            Change = change;
        }
    }

    public class TableColumnMoved : IContentChanged
    {
        /// <summary>
        /// FromIndex and ToIndex are column positions and are fixed at construction.
        /// </summary>
        public int FromIndex { get; private set; }

        public int ToIndex { get; private set; }

        public TableColumnMoved(int fromIndex, int toIndex)
        {
            FromIndex = fromIndex;
            ToIndex = toIndex;
        }
    }

    public class TableColumnFormatChanged : IContentChanged
    {
        public TableColumnViewModel Column { get; private set; }

        public TableColumnFormatChanged(TableColumnViewModel column)
        {
            Column = column;
        }
    }

    public class TableGroupAdded : IContentChanged
    {
        public TableColumnViewModel Column { get; private set; }
        
        /// <summary>
        /// Unlike Column, InsertIndex can be changed after the message is created.
        /// </summary>
        public int InsertIndex { get; set; }

        public TableGroupAdded(int insertIndex, TableColumnViewModel column)
        {
            InsertIndex = insertIndex;
            Column = column;
        }
    }

    public class TableGroupRemoved : IContentChanged
    {
        public int GroupIndex { get; set; }

        public TableGroupRemoved(int groupIndex)
        {
            GroupIndex = groupIndex;
        }
    }

    public class TableGroupMoved : IContentChanged
    {
        public int MoveFrom { get; set; }
        public int MoveTo { get; set; }

        /// <summary>
        /// The constructor takes the source index before the target index, although it assigns
        /// MoveTo first.
        /// </summary>
        public TableGroupMoved(int moveFrom, int moveTo)
        {
            MoveTo = moveTo;
            MoveFrom = moveFrom;
        }
    }

    /// <summary>
    /// Has no constructor, so Handled and Result both start as false until something sets them.
    /// </summary>
    public class GetIsLoadContentAsyncMessage : INodeMessage
    {
        public bool Handled { get; set; }

        public bool Result { get; set; }
    }
}
