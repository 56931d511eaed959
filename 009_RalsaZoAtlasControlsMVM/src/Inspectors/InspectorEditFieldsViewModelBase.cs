/*
 * Base for inspector view models that step through editable fields. Subclasses supply their fields
 * through GetEditFields, and EditField hands a chosen field to the navigation object built in the
 * constructor.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
    public abstract class InspectorEditFieldsViewModelBase : ViewModelBase
    {
        protected abstract List<IEditField> GetEditFields();

        protected InspectorEditFieldsViewModelBase(IAtlasController atlas, IInspectorEditField editField, InspectorTab tab)
        {
            this.Atlas = atlas;
            // GetEditFields is handed over as a delegate rather than called here.
            FieldsNavigation = new InspectorEditFieldsNavigation(editField, GetEditFields, tab);
        }

        public IAtlasController Atlas { get; }

        protected void EditField(IEditField field)
        {
            FieldsNavigation.EditField(field);
        }

        private InspectorEditFieldsNavigation FieldsNavigation { get; }
    }
}
