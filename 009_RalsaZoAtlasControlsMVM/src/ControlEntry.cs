/*
 * Identifies a content control by page and id and carries an optional details object. IsEqual
 * compares page and id ordinally, and both values must be non-null on this instance.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public class ControlEntry
	{
		public string Id
		{
			get;
			set;
		}

		public string DocumentPage
		{
			get;
			set;
		}

		public ControlEntry(string documentPage, string id)
		{
			this.DocumentPage = documentPage;
			this.Id = id;
		}

		public bool IsEqual(ControlEntry other)
		{
			return this.DocumentPage.Equals(other.DocumentPage) && this.Id.Equals(other.Id);
		}

		public object Details
		{
			get;
			set;
		}
	}
}
