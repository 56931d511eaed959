/*
 * Dialog view models raise a parameterless CloseRequest event for whoever hosts them.
 */
using System;

namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IViewModelDialog
	{
		event Action CloseRequest;
	}
}
