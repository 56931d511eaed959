/*
 * A pane-based page layout. Its contents are the non-null Content of each pane, and new panes can
 * get GUID identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class Dashboard : LayoutBase
    {
        [DataMember]
        public IList<DashboardPane> DashboardPanes { get; set; }
    
        [DataMember]
        public string DashboardLayout { get; set; }

        public override IList<ContentBase> GetContents()
        {
            // A null DashboardPanes makes Select throw ArgumentNullException. Panes with null
            // Content are skipped.
            return DashboardPanes.Select(pane => pane.Content).OfType<ContentBase>().ToList();
        }

        public static string NewPaneId()
        {
            // Returns a fresh GUID in the default 36-character hyphenated form.
            return Guid.NewGuid().ToString();
        }
    }
}
