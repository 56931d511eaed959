/*
 * Inspector host services: controller access, popup display, a notice after a ClientQuery is
 * updated, and the owning task pane.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Panes;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
	public interface IInspectorCallback
	{
		IAtlasController Atlas { get; }
		void ShowPopup(ShowDialogParameter parameter);
		void OnUpdated(ClientQuery query);
		AtlasTaskPane Pane { get; }
	}
}
