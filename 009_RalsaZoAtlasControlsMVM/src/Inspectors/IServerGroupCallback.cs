/*
 * Services for a server query group: the controller, the add-more navigation, popups, and handlers
 * that duplicate or delete a server query or remove one of its data sources.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
	public interface IServerGroupCallback
	{
		IAtlasController Atlas { get; }
		Navigation AddMoreNavigation { get; }

		void ShowPopup(ShowDialogParameter parameter);

		void OnDuplicateQuery(ServerQueryVM serverQueryVm);
		void OnDeleteQuery(ServerQueryVM serverQueryVm);
		void OnDeleteDataSource(ServerQueryVM serverQueryVm, NewDataSource dataSource);
	}
}
