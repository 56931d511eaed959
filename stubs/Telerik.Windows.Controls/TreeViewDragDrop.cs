// Stand-in for Telerik UI for WPF (not served): the tree view's drag-and-drop options.
using System.Collections.Generic;

namespace Telerik.Windows.Controls
{
    public enum DropPosition { Before, Inside, After }
}

namespace Telerik.Windows.Controls.TreeView
{
    public class TreeViewDragDropOptions
    {
        public DropPosition DropPosition { get; set; }

        public IEnumerable<object> DraggedItems { get; set; }

        public object DropTargetItem { get; set; }
    }
}
