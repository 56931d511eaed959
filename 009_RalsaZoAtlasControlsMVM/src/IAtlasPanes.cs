/*
 * Opens the add-in's panes and hubs, reacts to selection changes and inserted queries, and closes
 * every pane. CheckQueryAtSelection returns a query for the current selection.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Inspectors;

namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IAtlasPanes
	{
		void ShowInspector(ClientQuery query, ShowInspectorOption option);
		void ShowUploadHub();
		void ShowBatchHub();
		void OnSelectionChanged();
		void ShowParametersPane();
		void ShowNavigation();
		void ShowCacheList();
		void OnQueryInserted(ClientQuery query);
		void CloseAllPanes();
		void ShowStyleInspector();
		ClientQuery CheckQueryAtSelection();
	}
}
