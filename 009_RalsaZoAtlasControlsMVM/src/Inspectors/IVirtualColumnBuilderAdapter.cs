/*
 * Opens the virtual column builder to create or edit a calculated field for a client query; the
 * result comes back through okCallback, not through a return value.
 */
using System;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
	public interface IVirtualColumnBuilderAdapter
	{
		void NewVirtualColumn(ClientQueryVM clientQueryVm, CalculatedField field, ShowDialogParameter showDialogParameter, Action<CalculatedField> okCallback);
		void EditVirtualColumn(ClientQueryVM clientQueryVm, CalculatedField field, ShowDialogParameter showDialogParameter, Action<CalculatedField> okCallback);
	}
}
