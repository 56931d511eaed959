/*
 * Moves field editing forward and back through a list of editable fields supplied by the owner's
 * callback, which is fetched again on every step. The field being edited is the first one whose
 * IsEditing is set. Each step passes that field's neighbour to the edit callback, together with
 * this navigator and the inspector tab, so the editor for the new field can keep navigating.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
    public sealed class InspectorEditFieldsNavigation : IFieldPropertiesEditorNavigation
    {
        private readonly IInspectorEditField _editCallback;

        public InspectorEditFieldsNavigation(IInspectorEditField editCallback, Func<List<IEditField>> getEditFieldsCallback, InspectorTab inspectorType)
        {
            _editCallback = editCallback;
            GetEditFieldsCallback = getEditFieldsCallback;
            InspectorType = inspectorType;
        }

        public void Next()
        {
            var editFields = GetEditFields();

            var editingField = editFields.FirstOrDefault(f => f.IsEditing);
            if (editingField != null)
            {
                int index = editFields.IndexOf(editingField);
                // Stops at the end and does not wrap. With three fields and index 2 being edited,
                // 2 is not below Count - 1 = 2, so nothing happens.
                if (index >= 0 && index < editFields.Count - 1)
                {
                    var nextField = editFields[index + 1];
                    EditField(nextField);
                }
            }
        }

        public void Back()
        {
            var editFields = GetEditFields();

            var editingField = editFields.FirstOrDefault(f => f.IsEditing);
            if (editingField != null)
            {
                var index = editFields.IndexOf(editingField);
                // Index 0 has no previous field, so Back stops at the first one. If no field is
                // being edited, neither method does anything.
                if (index > 0)
                {
                    var nextField = editFields[index - 1];
                    EditField(nextField);
                }
            }
        }

        public List<IEditField> GetEditFields()
        {
            return GetEditFieldsCallback.Invoke();
        }

        public void EditField(IEditField nextField)
        {
            _editCallback.EditField(new InspectorEditFieldParameter(nextField, this, InspectorType));
        }

        private Func<List<IEditField>> GetEditFieldsCallback { get; }

        private InspectorTab InspectorType { get; }
    }
}
