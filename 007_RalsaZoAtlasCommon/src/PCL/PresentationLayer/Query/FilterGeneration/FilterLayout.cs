/*
 * Describes one filter layout: an id, title, description, direction, absolute or relative row and
 * column placement, and the list of filter fields. Three reserved ids mark the built-in system
 * layouts for sheet, row and column. The static IS_SYSTEM_* checks work on any IFilterLayout, and
 * the instance properties apply them to this object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.FilterGeneration
{
    [DataContract(IsReference = true, Namespace = "http://www.vendor.example/JetUploader10")]
    public class FilterLayout : IFilterLayout
    {
        /// <summary>
        /// Reserved ids for the system layouts, which the checks below compare case-insensitively.
        /// </summary>
        public static string IN_SHEET_FILTER_LAYOUT_ID => "AtlasDefault";
        public static string IN_ROW_FILTERS_LAYOUT_ID => "AtlasRow";
        public static string IN_COLUMN_FILTERS_LAYOUT_ID => "AtlasColumn";

        public bool IsSystemInRow => IS_SYSTEM_IN_ROW(this);

        public bool IsSystemInColumn => IS_SYSTEM_IN_COLUMN(this);

        public bool IsSystemInSheet => IS_SYSTEM_IN_SHEET(this);

        /// <summary>
        /// True only when IsSystem is set and the id matches. For example, IsSystem true with Id
        /// "atlasrow" passes, while a non-system layout with Id "AtlasRow" fails. A null Id on a
        /// system layout throws.
        /// </summary>
        public static bool IS_SYSTEM_IN_ROW(IFilterLayout layout)
        {
            return (layout.IsSystem && layout.Id.Equals(IN_ROW_FILTERS_LAYOUT_ID, StringComparison.InvariantCultureIgnoreCase));
        }

        public static bool IS_SYSTEM_IN_COLUMN(IFilterLayout layout)
        {
            return (layout.IsSystem && layout.Id.Equals(IN_COLUMN_FILTERS_LAYOUT_ID, StringComparison.InvariantCultureIgnoreCase));
        }

        public static bool IS_SYSTEM_IN_SHEET(IFilterLayout layout)
        {
            return (layout.IsSystem && layout.Id.Equals(IN_SHEET_FILTER_LAYOUT_ID, StringComparison.InvariantCultureIgnoreCase));
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public LayoutDirection LayoutDirection { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool IsSystem { get; set; }

        [DataMember]
        public bool IsAbsoluteRow { get; set; }

        [DataMember]
        public bool IsAbsoluteColumn { get; set; }

        [DataMember]
        public int RelativeRow { get; set; }

        [DataMember]
        public int RelativeColumn { get; set; }

        /// <summary>
        /// An explicit interface member, visible only through IFilterLayout. It reads Filters,
        /// whose getter replaces a null list, so the count is never taken on null.
        /// </summary>
        int IFilterLayout.FiltersCount => Filters.Count;

        [DataMember]
        public List<FieldString> Filters
        {
            get => _filters ?? (_filters = new List<FieldString>());
            set => _filters = value;
        }
        private List<FieldString> _filters = new List<FieldString>();

        /// <summary>
        /// Layouts built with new start at row 1 and column 1.
        /// </summary>
        [DataMember]
        public int AbsoluteRow { get; set; } = 1;

        [DataMember]
        public int AbsoluteColumn { get; set; } = 1;

    }
}
