/*
 * Connection verification host: error messages with exceptions, the list of services, a scope that
 * marks work as busy and disables events, and a disposable busy cursor.
 */
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using System;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.VerifyConnection
{
	public interface IVerifyConnectionViewModelHost
	{
		void ShowErrorMessage(string message, params Exception[] exceptions);
		IEnumerable<ServiceViewModel> GetServices();
		IStateScope BusyAndDisableEventsScope();
		IDisposable CreateBusyCursor();
	}
}
