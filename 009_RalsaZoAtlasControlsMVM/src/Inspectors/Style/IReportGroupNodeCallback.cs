/*
 * Lets a report group node ask for editing and reach the controller.
 */
namespace RalsaZo.Atlas.Controls.MVM.Inspectors.Style
{
	public interface IReportGroupNodeCallback
	{
		void OnEditGroup(ReportGroupNode group);

		IAtlasController Atlas { get; }
	}
}
