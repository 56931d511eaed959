/*
 * Abstract page layout. KnownType lets a serialized Layout be either a Canvas or a Dashboard, and
 * each lists its contents through GetContents.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    [KnownType(typeof(Canvas))]
    [KnownType(typeof(Dashboard))]
    public abstract class LayoutBase
    {
        public abstract IList<ContentBase> GetContents();
    }
}
