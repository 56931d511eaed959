/*
 * Supplies the loader hooks for loading a query's structure only. Filters load from the model,
 * fields keep the model's name, label and type, connections are created by name, and no filter
 * generation template is loaded.
 */
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    public class NewQueryStructureLoader : NewQueryLoaderBase
    {
        protected override NewFilter CreateFilter(FieldString filterModel, NewDataSource ds)
        {
            var result = NewFilter.LoadModel(ds, filterModel, null);

            return result;
        }

        protected override FieldVM CreateOutputField(NewDataSource ds, FieldOutputField outputModel)
        {
            var result = new FieldVM(ds, null)
            {
                Name = outputModel.Name,
                CustomDisplayLabel = outputModel.Label,
                Type = outputModel.Type,
            };

            return result;
        }

        protected override NewDataConnection CreateConnection(string connectionName)
        {
            var result = NewDataConnection.Create(connectionName);

            return result;
        }

        protected override bool IsLoadFilterGeneration()
        {
            // Returning false makes Load skip the filter generation template.
            return false;
        }
    }
}
