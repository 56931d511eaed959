/*
 * Shows the first rows of one table: BrowseDataSource builds a query over every field of the entity,
 * runs it off the UI thread and puts the rows in Data.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Controls.MVM.Panes.Builders.DataSourceBrowser
{
    public class DataSourceBrowserViewModel : ViewModelBase
    {
        private const uint RecordLimit = 500;
        private DataTable _data;
        private bool _isBusy;
        private string _errorMessage;

        public string Title { get; private set; }

        public DataTable Data
        {
            get { return _data; }
            set { Set(() => Data, ref _data, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(() => IsBusy, ref _isBusy, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { Set(() => ErrorMessage, ref _errorMessage, value); }
        }

        public Task BrowseDataSource(IAtlasController atlas, string connectionName, Entity entity)
        {
            Title = entity.GetLabel() ?? entity.GetName();
            IsBusy = true;
            return Task.Run(() => ReadRows(atlas, CreateQuery(atlas, connectionName, entity)))
                .ContinueWith(task =>
                {
                    if (task.Exception != null)
                        ErrorMessage = task.Exception.GetBaseException().Message;
                    else
                        Data = task.Result;
                    IsBusy = false;
                }, CancellationToken.None, TaskContinuationOptions.None, atlas.Core.GetUIScheduler());
        }

        /// <summary>
        /// One server query over the entity with one column per field, in field order.
        /// </summary>
        private static UnionQuery CreateQuery(IAtlasController atlas, string connectionName, Entity entity)
        {
            var query = new UnionQuery();
            var mq = new MasterQuery(false);
            var sq = new ServerQuery { RecordLimit = RecordLimit };
            mq.AddServerQuery(sq);
            query.AddMasterQuery(mq);

            var ds = DataSource.Create(entity.DsType, entity.GetName(), entity.GetLabel(), -1);
            sq.AddDataSource(ds);
            sq.DataConnection = new DataConnection { Name = connectionName };
            var order = 0;
            foreach (var field in entity.Fields.Values)
            {
                var outputField = FieldOutputField.Create(null, field.GetName(), field.GetLabel(), ds, "String");
                ds.OutputFields.Add(outputField.Key, outputField);
                var column = FieldColumn.Create(sq, outputField, order++);
                mq.Columns.Add(column);
                query.Columns.Add(column);
            }

            atlas.Core.GetReferenceResolver().ResolveServerQuery(sq, false);
            return query;
        }

        private static DataTable ReadRows(IAtlasController atlas, UnionQuery query)
        {
            var result = atlas.RunUnionQuery(query);
            var table = new DataTable();
            foreach (var name in result.ColumnNames) table.Columns.Add(name);
            result.InitReader();
            while (result.Read())
                table.Rows.Add(result.ColumnNames.Select(name => result.GetValue(name)).ToArray());
            return table;
        }
    }
}
