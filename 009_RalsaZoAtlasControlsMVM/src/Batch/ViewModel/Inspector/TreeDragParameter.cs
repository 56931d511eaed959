/*
 * Copies the drop position, the dragged items and the drop target from Telerik tree drag-and-drop
 * options into a plain object, so commands get them without handling UI elements.
 */
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TreeView;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector
{
    public class TreeDragParameter
    {
        // Position
        public DropPosition Position { get; set; }

        // Target
        public object Target { get; set; }

        // Sources
        public List<object> Sources { get; } = new List<object>();

        public TreeDragParameter(TreeViewDragDropOptions options)
        {
            Position = options.DropPosition;
            Sources.AddRange(options.DraggedItems);

            var target = options.DropTargetItem;
            // A null drop target gives a null Target; a target that is not a FrameworkElement
            // makes the cast throw InvalidCastException.
            Target = ((FrameworkElement)target)?.DataContext;
        }

    }
}
