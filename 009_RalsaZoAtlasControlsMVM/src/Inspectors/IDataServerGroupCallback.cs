/*
 * Edit, add-from-add-more and remove actions for fields; RemoveField takes a usage-check flag and
 * returns a bool.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
	public interface IDataServerGroupCallback
	{
		void OnEditField(IEditField fieldNode);
		void AddFieldFromAddMore(IOutputField field);
		bool RemoveField(IOutputField outputField, bool checkUsage);
	}
}
