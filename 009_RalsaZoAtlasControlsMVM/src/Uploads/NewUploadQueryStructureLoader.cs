/*
 * Supplies the base loader with objects built from stored models without a server. Connections are
 * created by name only, fields and filters come straight from their models, upload properties
 * start empty, and no parent fields are offered.
 */
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads
{
    public class NewUploadQueryStructureLoader : NewUploadQueryLoaderBase
    {
        protected override void OnBuildingTemplate()
        {
            // do not support server-side selects in client side code
        }
        
        protected override NewDataConnection CreateConnection(string connectionName)
        {
            return NewDataConnection.Create(connectionName);
        }

        protected override FieldVM CreateField(NewDataSource ds, FieldOutputField field)
        {
            var vm = new FieldVM(ds, null);
            vm.Name = field.Name;
            vm.SystemLabel = field.GetLabel() ?? field.Name;
            // A label starting with "@" is replaced by the system label, which is the field's
            // label or, failing that, its name.
            vm.CustomDisplayLabel = field.Label.StartsWith("@") ? vm.SystemLabel : field.Label;
            return vm;
        }

        protected override NewFilter CreateFilter(FieldString filterModel, NewDataSource dataSource)
        {
            return NewFilter.LoadModel(dataSource, filterModel, null);
        }

        protected override UploadFieldProperties CreateUploadFieldProperties(UploadQueryTemplate uploadTemplate, FieldVM uploadFieldVm)
        {
            return new UploadFieldProperties();
        }

        protected override List<FieldVM> CreateParentFieldsCallback(NewDataSource dataSource)
        {
            return new List<FieldVM>();
        }
    }
}
