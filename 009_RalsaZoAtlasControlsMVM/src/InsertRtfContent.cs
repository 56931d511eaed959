/*
 * Insert payload that carries a single name string, stored as given.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public class InsertRtfContent : IInsertContent
	{
		public string Name
		{
			get;
			set;
		}

		public InsertRtfContent(string name)
		{
			Name = name;
		}
	}
}
