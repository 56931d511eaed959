/*
 * Reports a runtime status of running, success or error.
 */
namespace RalsaZo.Atlas.Controls.MVM.Common
{
	public interface IRecordCount
	{
		RuntimeStatus Status { get; }
	}

	public enum RuntimeStatus
	{
		Running,
		Success,
		Error
	}
}
