/*
 * Drives a preview pane for one library item: a snippet node, an upload query or a batch task is
 * passed to its load method, which sets the title and presentation type, loads the item's metadata
 * into the shared MetaData view model and its query shape into QueryStructure. LoadSnippet and
 * LoadUploadQuery may then move the pane to the second tab, and they end by raising a change
 * notification for every property. MetaData is created once and reloaded in place. The static
 * Sample properties build design-time models with a null controller. QueryExtensions adds chaining
 * helpers for output fields.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    public class SnippetPreviewViewModel : ViewModelBase
    {
        /// <summary>
        /// The controller may be null, as in the sample models; this class dereferences it only in
        /// the browse command's error handler.
        /// </summary>
        public SnippetPreviewViewModel(IAtlasController atlas)
        {
            this.Atlas = atlas;
            QueryStructure = new QueryStructureViewModel();
        }

        public IAtlasController Atlas { get; set;  }

        string _title;
        SnippetPresentationType _snippetType;

        SnippetNode _snippet;
        public SnippetNode Snippet
        {
            get { return _snippet; }
            set
            {
                Set(() => Snippet, ref _snippet, value);
            }
        }

        /// <summary>
        /// Strips the folder and extension from the last saved path, so "C:\lib\Sales.snip" gives
        /// "Sales". Any missing link in the chain gives an empty string. No setter raises a change
        /// for this property; it refreshes only through the all-properties notification at the end
        /// of the load methods.
        /// </summary>
        public string FileTitle
        {
            get
            {
                if (Snippet != null && Snippet.Snippet != null && !string.IsNullOrEmpty(Snippet.Snippet.LastFileName))
                {
                    return Path.GetFileNameWithoutExtension(Snippet.Snippet.LastFileName);
                }
                return string.Empty;
            }

        }

        public static SnippetPreviewViewModel Sample
        {
            get
            {
                var sample = SnippetNode.CreateSample("My Snippet", SnippetPresentationType.ReportSummary);

                var model = new SnippetPreviewViewModel(null);

                model.LoadSnippet(sample);
                
                return model;
            }
        }

        /// <summary>
        /// Builds a query with one table source, CustTrans, and three typed fields. It adds one
        /// upload template whose columns each map a field to a formula naming it, for example
        /// "=AccountNum". Any failure is rethrown as a plain Exception whose message embeds the
        /// original exception's text.
        /// </summary>
        public static SnippetPreviewViewModel SampleUpload
        {
            get
            {
                try
                {
                    var uploadQuery = new UploadQuery();
                    uploadQuery.QueryType = QueryType.Upload;

                    IServerQuery query = new ServerQuery().SetConnection("localhost");
                    var ds = DataSource.Create(DataSourceType.Table, "CustTrans", "", -1);
                    ds.AddField(ds.CreateField("AccountNum", "Customer account", typeof(string)))
                        .AddField(ds.CreateField("TransDate", "Transaction date", typeof(DateTime)))
                        .AddField(ds.CreateField("AmountMST", "Amount", typeof(decimal)));
                    query.AddDataSource(ds);


                    var template = new UploadTemplate(query);

                    foreach (var field in ds.OutputFields.Values)
                    {
                        var uploadColumn = new UploadColumn(field, 0);
                        uploadColumn.UploadValue = "=" + field.Name;
                        template.Columns.Add(uploadColumn);
                    }

                    uploadQuery.UploadTemplates.Add(template);

                    var model = new SnippetPreviewViewModel(null);
                    model.LoadUploadQuery(uploadQuery);

                    return model;
                }
                catch (Exception e)
                {
                    throw new Exception("Sample error: " + e);
                }
            }
            
        }

        public static SnippetPreviewViewModel SampleBatch
        {
            get
            {
                var batchTask = CreateSampleBatchTask();

                var model = new SnippetPreviewViewModel(null);
                model.LoadBatchTask(batchTask);

                return model;
            }
        }

        /// <summary>
        /// The collection initializer calls Add on the existing Statements collection, so BatchTask
        /// must create that collection itself. The task holds one default UploadStatement.
        /// </summary>
        public static BatchTask CreateSampleBatchTask()
        {
            var batchTask = new BatchTask()
            {
                Title = "Sample batch",
                Statements =
                {
                    new UploadStatement()

                }
            };
            return batchTask;
        }




        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        /// <summary>
        /// Title is cleared first, so a null node leaves an empty title while Snippet and the other
        /// state stay as they were.
        /// </summary>
        public void LoadSnippet(SnippetNode snippet)
        {
            Title = string.Empty;

            if (snippet != null)
            {
                this.Snippet = snippet;
                // Only the first query counts, and it is tested as a client query, then an upload
                // query, then a batch task. If none matches, MetaData and QueryStructure keep the
                // previous item's content. snippet.Snippet must not be null here.
                var clientQuery = snippet.Snippet.Queries.FirstOrDefault() as ClientQuery;
                var uploadQuery = snippet.Snippet.Queries.FirstOrDefault() as UploadQuery;
                var batchTask = snippet.Snippet.Queries.FirstOrDefault() as BatchTask;

                SnippetType = snippet.SnippetType;

                Title = snippet.Title;

                if (clientQuery != null)
                {
                    MetaData.Load(clientQuery.MetaData ?? new MetaData());
                    QueryStructure.LoadClientQueryModel(clientQuery);
                }
                else if (uploadQuery != null)
                {
                    MetaData.Load(uploadQuery.MetaData ?? new MetaData());
                    QueryStructure.LoadUploadQuery(uploadQuery);
                }
                else if (batchTask != null)
                {
                    MetaData.Load(batchTask.MetaData ?? new MetaData());
                    QueryStructure.LoadBatchTask(batchTask);
                }
                // The pane moves away from the first tab only when it is showing and there is
                // neither a link nor instructions. For example, empty instructions and no link
                // select tab 1. Nothing here ever moves it back to tab 0.
                if (ActiveTabIndex == 0 && !HasExternalLink &&
                    string.IsNullOrEmpty(MetaData.Instructions))
                {
                    ActiveTabIndex = 1;
                }

                // In MVVM Light an empty property name notifies every property, which refreshes
                // computed ones such as FileTitle and HasExternalLink.
                RaisePropertyChanged(string.Empty);
            }
        }

        public void LoadUploadQuery(UploadQuery uploadQuery)
        {
            Title = string.Empty;
            // Clearing Snippet makes FileTitle empty, because this item has no snippet file.
            Snippet = null;
            
            if (uploadQuery != null)
            {
                SnippetType = SnippetNode.GetUploadSnippetType(uploadQuery);
                
                Title = uploadQuery.Title;
                MetaData.Load(uploadQuery.MetaData ?? new MetaData());
                QueryStructure.LoadUploadQuery(uploadQuery);

                if (ActiveTabIndex == 0 && !HasExternalLink &&
                    string.IsNullOrEmpty(MetaData.Instructions))
                {
                    ActiveTabIndex = 1;
                }
                
                RaisePropertyChanged(string.Empty);

            }
        }

        /// <summary>
        /// Unlike the other loaders, this leaves Snippet and the active tab unchanged and raises no
        /// all-properties notification, so only Title and SnippetType announce changes.
        /// </summary>
        public void LoadBatchTask(BatchTask batchTask)
        {
            Title = string.Empty;
            
            if (batchTask != null)
            {
                Title = batchTask.Title;
                SnippetType = SnippetPresentationType.BatchTask;
                MetaData.Load(batchTask.MetaData ?? new MetaData());
                QueryStructure.LoadBatchTask(batchTask);
            }
        }

        public SnippetPresentationType SnippetType
        {
            get { return _snippetType; }
            set { Set(() => SnippetType, ref _snippetType, value); }
        }

        public RelayCommand NextCommand { get; set; }
        public RelayCommand PreviousCommand { get; set; }

        public RelayCommand BrowseExternalCommand
        {
            get
            {
                // The getter creates a new command each time. It can run only while
                // HasExternalLink is true.
                return new RelayCommand(() =>
                {
                    try
                    {
                        // A relative or malformed link throws here, and the catch below reports
                        // it.
                        var link = new Uri(MetaData.ExternalLink, UriKind.Absolute);
                        if (link.Scheme != Uri.UriSchemeHttp && link.Scheme != Uri.UriSchemeHttps)
                        {
                            throw new InvalidOperationException("External link is not a web address: " + MetaData.ExternalLink);
                        }
                        // On .NET Framework, Process.Start uses the shell by default, so the URL
                        // opens in the default browser.
                        Process.Start(link.AbsoluteUri);
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to browse external link", e);
                    }
                }, () => HasExternalLink);
            }
        }

        int _activeTabIndex;
        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set { Set(() => ActiveTabIndex, ref _activeTabIndex, value); }
        }

        public bool HasExternalLink
        {
            get
            {
                // This reads the current metadata on each call; the UI hears of a change only
                // through the notification raised by the load methods.
                return !string.IsNullOrEmpty(MetaData.ExternalLink);
            }
        }

        private readonly MetaDataViewModel _metaData = new MetaDataViewModel();
        public MetaDataViewModel MetaData
        {
            get { return _metaData; }
        }




        public QueryStructureViewModel QueryStructure { get; set; }
    }

    public static class QueryExtensions
    {
        /// <summary>
        /// Changes the given field and returns that same instance, so calls can be chained.
        /// </summary>
        public static FieldOutputField Aggregate(this FieldOutputField field, Aggregation agg)
        {
            field.Aggregation = agg;
            return field;
        }

        public static FieldOutputField GetField(this DataSource ds, string name)
        {
            // Uses an exact, case-sensitive match and returns the first hit, or null if no field
            // matches. A field whose Name is null makes this throw.
            return ds.OutputFields.Values.FirstOrDefault(f => f.Name.Equals(name));
        }
    }
}
