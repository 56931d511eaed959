using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Report.Presentation
{
    /// <summary>
    /// IsReference keeps shared subgroup instances as single objects during serialization.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/JetUploader10", IsReference = true)]
    public class GroupMetaData
    {
        [DataMember]
        public List<ColumnValueMetaData> GroupData { get; set; } = new List<ColumnValueMetaData>();

        [DataMember]
        public List<GroupMetaData> SubGroups { get; set; } = new List<GroupMetaData>();

        /// <summary>
        /// The row at which this group starts (zero based).
        /// </summary>
        [DataMember]
        public int StartRow { get; set; }

        /// <summary>
        /// The row at which this group ends (zero based).
        /// </summary>
        [DataMember]
        public int EndRow { get; set; }

        /// <summary>
        /// Yields this group when the row lies inside it, then the matching subgroups. If no
        /// subgroup covers the row, it yields every nested subgroup instead.
        /// </summary>
        public IEnumerable<GroupMetaData> FindGroups(int row)
        {
            //  the row is in range of this group
            if (row >= StartRow && row <= EndRow)
            {
                yield return this;

                //  if we have any sub groups
                if (SubGroups != null && SubGroups.Any())
                {
                    bool isInSubGroup = false;

                    //  add all sub groups in range
                    foreach (var sub in SubGroups.SelectMany(item => item.FindGroups(row)).Where(res => res != null))
                    {
                        isInSubGroup = true;
                        yield return sub;
                    }

                    //  no sub groups where found that are in range and any group should be included
                    if (!isInSubGroup)
                    {
                        // Fallback for rows between subgroups, such as a total row, which then
                        // belong to all nested groups.
                        foreach (var sub in GetAllSubGroups())
                        {
                            yield return sub;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns all the sub groups
        /// </summary>
        /// <returns></returns>
        private IEnumerable<GroupMetaData> GetAllSubGroups()
        {
            if (SubGroups != null)
            {
                // Depth-first: each subgroup comes before its own descendants.
                foreach (var item in SubGroups.SelectMany(s => new[] { s }.Concat(s.GetAllSubGroups())))
                {
                    yield return item;
                }
            }
        }

        public override string ToString()
        {
            string str = string.Join(", ", GroupData.Select(data => data.ToString()));
            return $"{StartRow}:{EndRow} - {str}";
        }
    }
}
