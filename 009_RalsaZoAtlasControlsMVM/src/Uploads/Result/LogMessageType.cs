/*
 * Severity of an upload log entry: error or warning.
 */
namespace RalsaZo.Atlas.Controls.MVM.Uploads.Result
{
	public enum LogMessageType
	{
		Error,
		Warning
	}
}
