/*
 * Shows the first rows of one table: BrowseDataSource builds a query over every field of the entity,
 * runs it off the UI thread and puts the rows in Data.
 */
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.FieldLookup;

namespace RalsaZo.Atlas.Controls.MVM.Panes.Builders.DataSourceBrowser
{
    public class DataSourceBrowserViewModel : ViewModelBase
    {
        /// <summary>
        /// Row cap that CreateQuery sets on the first server query of the primary master query.
        /// </summary>
        private const uint RecordLimit = 500;
        private DataTable _data;
        private bool _isBusy;
        private string _errorMessage;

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
            // Set on the calling thread before the work starts; the continuation clears it whether
            // the read succeeds or fails.
            IsBusy = true;
            // Query creation and reading both run on a thread-pool thread, while the continuation
            // runs on the core's UI scheduler, so Data, ErrorMessage and IsBusy change on the UI
            // thread. The returned task is the continuation, so it completes after those
            // properties are set.
            return Task.Run(() => ReadRows(atlas, CreateQuery(atlas, connectionName, entity)))
                .ContinueWith(task =>
                {
                    // On failure the innermost exception's message is shown and Data keeps the
                    // table it already had.
                    if (task.Exception != null)
                        ErrorMessage = task.Exception.GetBaseException().Message;
                    else
                        Data = task.Result;
                    IsBusy = false;
                }, CancellationToken.None, TaskContinuationOptions.None, atlas.Core.GetUIScheduler());
        }

        /// <summary>
        /// The field lookup's query over the entity, with one column per field in field order.
        /// </summary>
        private static UnionQuery CreateQuery(IAtlasController atlas, string connectionName, Entity entity)
        {
            var columns = entity.Fields.Values.Select(field => new LookupColumn(field.GetName(), field.GetLabel())).ToList();
            // A FieldLookupViewModel is created only so its CreateQuery can build the query for
            // these columns.
            var query = new FieldLookupViewModel(atlas, null, connectionName, entity.GetName(), null, null).CreateQuery(entity, columns);
            query.PrimaryMasterQuery.ServerQueries.First().RecordLimit = RecordLimit;
            return query;
        }

        private static DataTable ReadRows(IAtlasController atlas, UnionQuery query)
        {
            var result = atlas.RunUnionQuery(query);
            var table = new DataTable();
            // Each column is added by name only, which gives it DataTable's default string type.
            foreach (var name in result.ColumnNames) table.Columns.Add(name);
            // InitReader comes before the Read loop, and each row's values are taken in
            // ColumnNames order so they line up with the columns added above.
            result.InitReader();
            while (result.Read())
                table.Rows.Add(result.ColumnNames.Select(name => result.GetValue(name)).ToArray());
            return table;
        }
    }
}
