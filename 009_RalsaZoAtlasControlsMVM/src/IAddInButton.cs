/*
 * A ribbon button with enabled and visible flags, a Clicked event and Invoke.
 */
using System;

namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IAddInButton
	{
		bool IsEnabled { get; set; }
		bool IsVisible { get; set; }
		event Action Clicked;
		void Invoke();
	}
}
