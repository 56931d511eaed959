/*
 * Shows an error message with any number of related exceptions, including none.
 */
using System;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
	public interface IHelpCallback
	{
		void ShowErrorMessage(string errorMessage, params Exception[] exception);
	}
}
