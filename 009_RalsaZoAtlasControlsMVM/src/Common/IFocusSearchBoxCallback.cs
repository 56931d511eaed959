/*
 * Holds a settable action that focuses a search box when it is invoked.
 */
using System;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
	public interface IFocusSearchBoxCallback
	{
		Action FocusSearchBoxCallback { get; set; }
	}
}
