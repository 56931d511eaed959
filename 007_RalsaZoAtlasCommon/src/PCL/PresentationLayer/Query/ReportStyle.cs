/*
 * Keeps report display options and normalizes the insert method a report uses. The true default
 * for column headings is restored before deserialization, because the data contract serializer
 * skips field initializers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    [DataContract(IsReference = true,
        Namespace = "http://www.uploader.example/JetUploader10")]
    public class ReportStyle
    {
        // eventually this probably should be solved by versioning rather than simply making old properties the default value
        bool _isShowColumnHeadings = true;

        [DataMember]
        public bool IsShowColumnHeadings
        {
            get { return _isShowColumnHeadings; }
            set { _isShowColumnHeadings = value; }
        }

        [DataMember]
        public bool ShowReportTitle { get; set; }

        [DataMember]
        public bool IsInteractive { get; set; }

        [DataMember]
        public ReportLayout Layout { get; set; }

        /// <summary>
        /// Nullable, so an absent value stays null rather than becoming false.
        /// </summary>
        [DataMember]
        public bool? IsRetainFullFormat { get; set; }

        // This method ensures that ShowColumnHeadings has a proper value (true VS false).
        [OnDeserializing]
        internal void OnDeserializing(StreamingContext context)
        {
            // Runs before members are read, so data without IsShowColumnHeadings leaves it true,
            // while data that carries it overwrites this.
            IsShowColumnHeadings = true;
        }

        [DataMember]
        public ReportInsertType? ReportInsertMethod { get; set; }

        /// <summary>
        /// Writes the normalized value back: null becomes ExpandAsNeeded, and any type in the
        /// unsupported list (which holds only OverWrite) becomes Rows. Later reads of
        /// ReportInsertMethod therefore see the same result.
        /// </summary>
        public ReportInsertType GetReportInsertMethod()
        {
            ReportInsertMethod = ReportInsertMethod ?? ReportInsertType.ExpandAsNeeded;

            if (UnsupportedReportInsertTypes.Contains(ReportInsertMethod.Value))
                ReportInsertMethod = ReportInsertType.Rows;

            return ReportInsertMethod.Value;
        }

        private static List<ReportInsertType> UnsupportedReportInsertTypes
        {
            get
            {
                // Builds a new list on every access.
                return new List<ReportInsertType>() { ReportInsertType.OverWrite };
            }
        }
    }
}
