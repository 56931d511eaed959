/*
 * Static structural equality checks for saved projects. Two projects match when their names, saved
 * queries and ordered pages all match, and each page's layout is compared as either a dashboard or
 * a canvas. Every method stops at the first difference and returns false. Lists are compared by
 * position, so the same items in a different order count as different. Null strings are treated as
 * empty in name, title and layout comparisons.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.DrillDown.ContextPane.Comparers
{
	public static class ProjectComparer
	{
        /// <summary>
        /// Two null projects count as the same; exactly one null counts as different.
        /// </summary>
        public static bool IsSameProject(Project left, Project right)
        {
            if (left == null && right != null || left != null && right == null)
            {
                return false;
            }
            if (left == null && right == null)
            {
                return true;
            }
            // A null name and an empty name are treated as equal.
            if (!(left.Name ?? string.Empty).Equals(right.Name ?? string.Empty))
            {
                return false;
            }
            if (!IsSameSavedQueries(left, right))
            {
                return false;
            }

            // After the counts match, pages are compared pairwise by index.
            if (!left.Pages.Count.Equals(right.Pages.Count))
            {
                return false;
            }

            for (var pageIndex = 0; pageIndex < left.Pages.Count; pageIndex++)
            {
                var leftPage = left.Pages[pageIndex];
                var rightPage = right.Pages[pageIndex];
                if (!IsSamePage(leftPage, rightPage))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsSameLayout(LayoutBase left, LayoutBase right)
        {
	        // The layout kind is taken from the left side; if the right side is the other kind,
	        // the called method returns false.
	        if (left is Dashboard inLeft)
            {
                return IsSameDashboard(inLeft, right);
            }
	        return IsSameCanvas((Canvas) left, right);
        }

        public static bool IsSameDashboard(Dashboard left, LayoutBase layout)
        {
	        if (!(layout is Dashboard right))
            {
                return false;
            }

            // Panes are compared in order, so the same two panes swapped count as different.
            if (!left.DashboardPanes.Count.Equals(right.DashboardPanes.Count))
            {
                return false;
            }
            for (var dashboardIndex = 0; dashboardIndex < left.DashboardPanes.Count; dashboardIndex++)
            {
                var leftPane = left.DashboardPanes[dashboardIndex];
                var rightPane = right.DashboardPanes[dashboardIndex];
                if (!IsSameDashboardPane(leftPane, rightPane))
                {
                    return false;
                }
            }

            if (!(left.DashboardLayout ?? string.Empty).Equals(right.DashboardLayout ?? string.Empty))
            {
                return false;
            }
            return true;
        }

        public static bool IsSameDiagramNode(DiagramNode left, DiagramNode other)
        {
            // Only position and size are compared, and they must match exactly; any other node
            // data is ignored.
            if (left.Position.X.Equals(other.Position.X) && left.Position.Y.Equals(other.Position.Y) &&
                left.Width.Equals(other.Width) && left.Height.Equals(other.Height))
            {
                return true;
            }
            return false;
        }

        public static bool IsSameDashboardPane(DashboardPane left, DashboardPane right)
        {
            // A pane's identity is only its PaneId and Title, with null treated as empty.
            return (left.PaneId ?? string.Empty).Equals(right.PaneId ?? string.Empty) &&
                (left.Title ?? string.Empty).Equals(right.Title ?? string.Empty);
        }

        public static bool IsSameCanvas(Canvas left, LayoutBase layout)
        {
	        if (!(layout is Canvas right))
            {
                return false;
            }

            if (!left.DiagramNodes.Count.Equals(right.DiagramNodes.Count))
            {
                return false;
            }

            for (var nodeIndex = 0; nodeIndex < left.DiagramNodes.Count; nodeIndex++)
            {
                var leftNode = left.DiagramNodes[nodeIndex];
                var rightNode = right.DiagramNodes[nodeIndex];
                if (!IsSameDiagramNode(leftNode, rightNode))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsSamePage(Page left, Page right)
        {
            // A page matches only when title, orientation, page layout, layout, visibility and
            // aspect ratio all match.
            if (!(left.Title ?? string.Empty).Equals(right.Title ?? string.Empty))
            {
                return false;
            }
            if (!left.Orientation.Equals(right.Orientation))
            {
                return false;
            }
            if (!left.PageLayout.Equals(right.PageLayout))
            {
                return false;
            }
            if (!IsSameLayout(left.Layout, right.Layout))
            {
                return false;
            }

            if (left.IsVisible != right.IsVisible)
            {
                return false;
            }

            // Both aspect ratios null counts as a match, exactly one null as a difference, and
            // when both are present IsEqual decides.
            if (left.AspectRatio == null && right.AspectRatio != null ||
                left.AspectRatio != null && right.AspectRatio == null)
            {
                return false;
            }
            if (left.AspectRatio != null && !left.AspectRatio.IsEqual(right.AspectRatio))
            {
                return false;
            }
            return true;
        }

        private static bool IsSameSavedQueries(Project left, Project right)
        {
            // Both dictionaries map content ids to saved queries.
            var lDict = left.ContentIdToPresentationQueryDict;
            var rDict = right.ContentIdToPresentationQueryDict;
            if (!lDict.Count.Equals(rDict.Count))
            {
                return false;
            }
            // SequenceEqual compares the keys in enumeration order, so the same key set enumerated
            // in a different order counts as different.
            if (!lDict.Keys.SequenceEqual(rDict.Keys))
            {
                return false;
            }
            // Once the key sequences match, each pair of queries under the same key is compared
            // through QueryComparer.
            foreach (var key in lDict.Keys)
            {
                var lvalue = lDict[key];
                var rvalue = rDict[key];
                if (!QueryComparer.IsSameQuery(lvalue, rvalue))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
