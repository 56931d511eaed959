/*
 * Serializable project details: a required id and a formula drill-down flag that defaults to true.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Office
{
	using global::System.Runtime.Serialization;

	[DataContract(Namespace = RalsaZo.Atlas.Common.PCL.XmlNamespaces.JetUploader10, IsReference = false)]
    public class ProjectDetails
    {
        [DataMember]
        public string Id
        {
            get
            {
                return _id;
            }
            
            set
            {
                // The value is stored before the check, so a rejected null or empty id still
                // replaces the old one.
                _id = value;
                if (string.IsNullOrEmpty(_id))
                {
                    throw new System.NullReferenceException("Project ID cannot be null or empty");
                }
            }
        }

		private string _id;

		[DataMember]
		public bool? IsFormulaDrillDown
		{
			get
			{
				// A missing flag becomes true on read and stays stored, so the getter never
				// returns null.
				if (!_isFormulaDrillDown.HasValue)
				{
					_isFormulaDrillDown = true;
				}
				return _isFormulaDrillDown;
			}
			set
			{
				_isFormulaDrillDown = value;
			}
		}

		public bool IsFormula()
		{
			if (!IsFormulaDrillDown.HasValue)
			{
				return true;
			}
			return IsFormulaDrillDown.Value;
		}

		private bool? _isFormulaDrillDown;
	}
}
