/*
 * Lists the document's controls and selects one by entry or by name. IAddInCore extends this
 * interface.
 */
using System.Collections.Generic;
using RalsaZo.Atlas.CommonClient.AddIn;

namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IControlNavigation
	{
		List<ControlEntry> GetDocumentControls();

		void SelectControl(ControlEntry control);

		void SelectControl(string controlName);

		ControlEntry GetSelectedControl();
	}
}
