/*
 * Plain-text and HTML e-mail bodies for IEmailBody, where each subclass fixes IsBodyHtml and the
 * contents can be set freely.
 */

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Common.Email
{
	public abstract class EmailBody : IEmailBody
	{
		public abstract bool IsBodyHtml { get; }
		public abstract string Contents { get; set; }
	}

	public class EmailBodyHtml : EmailBody
	{
		public override string Contents { get; set; }

		public override bool IsBodyHtml { get; } = true;
	}

	public class EmailBodyText : EmailBody
	{
		/// <summary>
		/// It has no initializer, so the value stays false, which marks the body as plain text.
		/// </summary>
		public override bool IsBodyHtml { get; }
		public override string Contents { get; set; }
	}
}
