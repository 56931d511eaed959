/*
 * Editable email body text, plus a read-only flag that says whether the text is HTML.
 */
namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Common.Email
{
	public interface IEmailBody
	{
		string Contents { get; set; }
		bool IsBodyHtml { get; }
	}
}
