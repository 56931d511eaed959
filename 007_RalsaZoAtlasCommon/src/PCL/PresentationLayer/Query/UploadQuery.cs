/*
 * Describes an upload query made of one or more upload templates, with its own title, type,
 * instructions and metadata. The validation flag, the success and failure method names and the
 * return field key are read from and written to the first template only. These members throw
 * InvalidOperationException from First() when the template list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    [DataContract(
        IsReference = true,
        Namespace = "http://www.uploader.example/JetUploader10")]
    public class UploadQuery : IQuery
    {
        public UploadQuery()
        {
        }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public QueryType QueryType { get; set; }

        [DataMember]
        public string Instructions { get; set; }

        [DataMember]
        private readonly List<UploadTemplate> _uploadTemplates = new List<UploadTemplate>();

        /// <summary>
        /// Has no setter, so templates are added to the returned list.
        /// </summary>
        public List<UploadTemplate> UploadTemplates
        {
            get { return _uploadTemplates; }
        }

        public bool IsDisableValidation => UploadTemplates.First().IsDisableValidation;

        public string SuccessMethodName
        {
            get => UploadTemplates.First().SuccessMethodName;
            set => UploadTemplates.First().SuccessMethodName = value;
        }

        public string FailureMethodName
        {
            get => UploadTemplates.First().FailureMethodName;
            set => UploadTemplates.First().FailureMethodName = value;
        }

        public string ReturnFieldKey
        {
            get => UploadTemplates.First().ReturnFieldKey;
            set => UploadTemplates.First().ReturnFieldKey = value;
        }

        [DataMember]
        public string ReturnFieldInsertLocation { get; set; }

        /// <summary>
        /// Both values must be non-empty: the first template's return field key and this query's
        /// insert location.
        /// </summary>
        public bool HasReturnField => !string.IsNullOrEmpty(ReturnFieldKey) && !string.IsNullOrEmpty(ReturnFieldInsertLocation);

        [DataMember]
        public MetaData MetaData { get; set; }
    }
}
