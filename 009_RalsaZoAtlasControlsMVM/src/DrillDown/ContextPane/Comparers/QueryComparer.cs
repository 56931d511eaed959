/*
 * Static entry points that compare two client queries or two union queries by handing the work to
 * a fresh UnionQueryComparer on each call and returning its result.
 */
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.Query;

namespace RalsaZo.Atlas.Controls.MVM.DrillDown.ContextPane.Comparers
{
    public class QueryComparer
    {
        public static bool IsSameQuery(ClientQuery left, ClientQuery right)
        {
            return new UnionQueryComparer().IsSameClientQuery(left, right);
        }

	    public static bool IsSameUnionQuery(UnionQuery left, UnionQuery right)
	    {
		    return new UnionQueryComparer().IsSameUnionQuery(left, right);
	    }
    }
}
