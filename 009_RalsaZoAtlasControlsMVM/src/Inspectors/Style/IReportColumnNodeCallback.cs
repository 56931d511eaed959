/*
 * Lets a report column node ask for editing and reach the controller.
 */
using RalsaZo.Atlas.Controls.MVM.Inspectors;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors.Style
{
	public interface IReportColumnNodeCallback
	{
		void OnEditColumn(ReportColumnNode column);
		IAtlasController Atlas { get; }
	}
}
