/*
 * Three pane modes: Upload, Properties and Label.
 */
namespace RalsaZo.Atlas.Controls.MVM.Panes
{
	public enum PaneState
	{
		Upload,
		Properties,
		Label
	}
}
