/*
 * Fills a caller-supplied list of editors for either an output field or a filter, given the
 * properties editor that will contain them. Both methods take the target list instead of returning
 * one.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.FieldEditors
{
	public interface IFieldEditorBuilder
	{
		void BuildFieldEditors(FieldPropertiesEditorViewModel editorContainer, IOutputField outputField, List<EditFieldNodeBase> editors);
		void BuildFilterEditors(FieldPropertiesEditorViewModel editorContainer, NewFilter filter, List<EditFieldNodeBase> editors);
	}
}
