/*
 * A serializable width and height held as doubles, with a value comparison available through
 * IsEqual.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class AtlasSize
    {
        [DataMember]
        public double Width { get; set; }
    
        [DataMember]
        public double Height { get; set; }

        public AtlasSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public AtlasSize()
        {
            
        }

        /// <summary>
        /// Returns true if this instance has the same width and height values as other
        /// </summary>
        public bool IsEqual(AtlasSize other)
        {
            // A null argument counts as unequal instead of throwing.
            if (other == null)
                return false;
            
            // The comparison is exact, with no tolerance, so 0.1+0.2 differs from 0.3.
            // double.Equals also treats NaN as equal to NaN.
            return this.Width.Equals(other.Width) && this.Height.Equals(other.Height);
        }
    }
}
