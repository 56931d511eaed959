/*
 * Places generated filters. It gives a direction; row and column as absolute and relative values,
 * each with an IsAbsolute flag; a filter count; a system flag; and an id.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.FilterGeneration
{
    public interface IFilterLayout
    {
        LayoutDirection LayoutDirection { get; }

        bool IsAbsoluteRow { get; }

        bool IsAbsoluteColumn { get; }

        int AbsoluteRow { get; }

        int AbsoluteColumn { get; }

        int RelativeRow { get; }

        int RelativeColumn { get; }

        int FiltersCount { get; }

        bool IsSystem { get; }

        string Id { get; }
    }
}
