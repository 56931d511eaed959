/*
 * A client query attribute that holds an ordered list of filter layouts.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.FilterGeneration
{
    [DataContract(IsReference = true, Namespace = "http://www.vendor.example/JetUploader10")]
    public class FilterGenerationTemplate : IClientQueryAttribute
    {
        public FilterGenerationTemplate()
        {
        }

        [DataMember]
        public List<FilterLayout> Layouts
        {
            // Creates an empty list when the field is null, so readers never get null.
            get => _layouts ?? (_layouts = new List<FilterLayout>());
            set => _layouts = value;
        }
        private List<FilterLayout> _layouts = new List<FilterLayout>();
    }
}
