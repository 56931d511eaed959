/*
 * Treats several disposables as one state scope and disposes them in reverse order of
 * registration, so later scopes unwind before earlier ones. Null entries are skipped.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.CommonClient.AddIn.Common;

namespace RalsaZo.Atlas.Controls.MVM
{
	public class CompositeStateScope : IStateScope
	{
		private readonly List<IDisposable> _items = new List<IDisposable>();

		public CompositeStateScope(params IDisposable[] items)
			=> _items.AddRange(items);

		public void Dispose()
		{
			for (int i = _items.Count - 1; i >= 0; i--)
			{
				_items[i]?.Dispose();
			}
		}
	}
}
