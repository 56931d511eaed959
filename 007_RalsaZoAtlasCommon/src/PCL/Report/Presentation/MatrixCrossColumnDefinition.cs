/*
 * Definition of a cross-tab value column under a top column node. It collects the chain of top
 * column groups and their values in two parallel lists.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Common.PCL.Report.Presentation
{
    public class MatrixCrossColumnDefinition : ColumnDefinition
    {
        public Node TopColumnNode { get; set; }

        public ValueColumnGroup ValueColumn { get; set; }

        public readonly List<ColumnGroup> TopColumns = new List<ColumnGroup>();
        public readonly List<object> TopColumnValues = new List<object>();

        public MatrixCrossColumnDefinition(Node topColumnNode, ValueColumnGroup valueColumn)
        {
            TopColumnNode = topColumnNode;
            ValueColumn = valueColumn;
            // A null valueColumn throws before this check; the check catches a value column whose
            // Field is null.
            OutputColumn = ValueColumn.Field;

            if (OutputColumn == null) throw new NullReferenceException("Output column cannot be null!");
        }

        public void Push(ColumnGroup topColumn, object topColumnNodeData)
        {
            // Both lists are prepended together, so their indexes stay aligned; pushing A then B
            // leaves B first.
            TopColumns.Insert(0, topColumn);
            TopColumnValues.Insert(0, topColumnNodeData);
        }
    }
}
