/*
 * Three filter criteria states, valued 0 for Normal, 1 for Warning and 2 for Error.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public enum FilterCriteriaState
	{
		Normal,
		Warning,
		Error

	}
}
