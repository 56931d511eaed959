/*
 * Filter actions for a server group: edit, add from add-more, and remove, plus access to the
 * filter generation template editor and whether the query is the primary master.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
	public interface IFilterServerGroupCallback
	{
		void OnEditFilter(IEditField filterNode);
		void AddFilterFromAddMore(NewFilter filter);
		void RemoveFilter(NewFilter filterNode);
		FilterGeneration.ViewModel.FilterGenerationTemplateEditorViewModel GetFilterGenerationEditor();
		bool IsPrimaryMasterQuery { get; }
	}
}
