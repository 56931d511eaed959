/*
 * Enumerates the five upload kinds, from Append through Batch.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public enum UploadQueryType
	{
		Append,
		Update,
		FindReplace,
		Journal,
		Batch
	}
}
