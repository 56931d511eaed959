/*
 * Represents one saved snippet in the library list. The constructor reads the snippet's first
 * query to choose its kind and to collect the server queries it reads, which UsesDataSource then
 * searches by connection and data source name. Selection and visibility raise change notifications
 * for the view, and preview is handed to a callback supplied from outside. Static helpers build
 * nodes from a file name or make design-time samples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.CommonClient;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    public class SnippetNode : ViewModelBase
    {
        private bool _isSelected;

        public SnippetNode(SnippetFileInfo file, AtlasSnippet snippet)
        {
            File = file;
            Snippet = snippet;
            ServerQueries = new List<IServerQuery>();
            // Title is the file info's file name without its extension; for example, Sales.snip
            // gives Sales. With no file, Title stays null until it is set.
            if (File != null)
            {
                Title = Path.GetFileNameWithoutExtension(file.FileName);
            }

            if (Snippet != null)
            {
                // Only the first query decides the kind. With no queries, or a query of another
                // type, SnippetType keeps the enum's default and ServerQueries stays empty.
                var query = Snippet.Queries.FirstOrDefault();

                if (query is ClientQuery)
                {
                    var clientQuery = (ClientQuery) query;
                    SnippetType = GetQuerySnippetType(clientQuery);
                    foreach (var x in clientQuery.GetServerQueries()) ServerQueries.Add(x);
                }
                else if (query is UploadQuery)
                {
                    var uploadQuery = (UploadQuery) query;
                    SnippetType = GetUploadSnippetType(uploadQuery);
                    foreach (var x in uploadQuery.UploadTemplates.Select(template => template.Query)) ServerQueries.Add(x);
                }
                else if (query is BatchTask)
                {
                    // Batch tasks only set the kind and add nothing to ServerQueries, so
                    // UsesDataSource is always false for them.
                    SnippetType = SnippetPresentationType.BatchTask;
                }
            }
        }

        public SnippetFileInfo File { get; set; }

        public AtlasSnippet Snippet { get; set; }

        private Action<SnippetNode> SelectedCallback { get; set; }

        public string Title { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Set returns true only when the value changes, so the callback runs once on the
                // switch to true, not when true is assigned again, and never on deselection.
                if (SetIsSelected(value))
                {
                    if (value && SelectedCallback != null) SelectedCallback(this);
                }
            }
        }

        public string DirectoryName { get; set; }

        /// <summary>
        /// Raises notification without invoking the selected callback, and returns whether the
        /// value changed.
        /// </summary>
        public bool SetIsSelected(bool value)
        {
            return Set(() => IsSelected, ref _isSelected, value);
        }

        public List<IServerQuery> ServerQueries { get; set; }

        public bool UsesDataSource(string connection, string dataSourceName)
        {
            // Both names use string.Equals, which is ordinal and case-sensitive, so Sales and
            // sales do not match.
            return ServerQueries.Where(s => s.DataConnection.Name.Equals(connection)).SelectMany(s => s.DataSourcesList).Any(ds => ds.Name.Equals(dataSourceName));
        }

        public static SnippetPresentationType GetQuerySnippetType(ClientQuery query)
        {
            // Every client query maps to ReportList; the argument is not inspected.
            return SnippetPresentationType.ReportList;
        }

        public static SnippetPresentationType GetUploadSnippetType(UploadQuery upload)
        {
            switch (upload.QueryType)
            {
                case QueryType.Insert:
                    return SnippetPresentationType.Append;
                case QueryType.Replace:
                    return SnippetPresentationType.Replace;
                case QueryType.Update:
                    return SnippetPresentationType.Update;
                case QueryType.JournalHeader:
                case QueryType.JournalLine:
                    return SnippetPresentationType.Journal;
                default:
                    // Any other query type throws ArgumentOutOfRangeException, which propagates
                    // out of the SnippetNode constructor.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public SnippetPresentationType SnippetType { get; set; }

        private bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set { Set(() => IsVisible, ref _isVisible, value); }
        }

        public Action<SnippetNode> PreviewCallback { get; set; }

        public RelayCommand PreviewCommand
        {
            get
            {
                // A new command is built on every read. It can execute only while PreviewCallback
                // is set, and any exception from the callback goes to the event log as an error
                // instead of propagating.
                return new RelayCommand(() =>
                                            {
                                                try
                                                {
                                                    PreviewCallback(this);
                                                }
                                                catch (Exception ex)
                                                {
                                                    OnunhandledException("Unexpected error when attempting to preview snippet.", ex);
                                                }
                                            }, () => PreviewCallback != null);
            }
        }

        private void OnunhandledException(string message, Exception exception)
        {
            AtlasEventLog.Write(message, exception, AtlasEventLog.EventType.Error);
        }

        public DateTime LastWrite { get; set; }

        public string Workspace { get; set; }

        public static SnippetNode CreateSample(string name, SnippetPresentationType type)
        {
            AtlasSavedQuery query = new AtlasSavedQuery();
            query.Name = name;
            var snippet = new AtlasSnippet();

            return new SnippetNode(new SnippetFileInfo(query, name), snippet) { Title = name, SnippetType = type };
        }

        public static List<SnippetNode> CreateSamples(string workspaceTitle)
        {
            var group = 0;
            return Enum.GetValues(typeof(SnippetPresentationType))
                .OfType<SnippetPresentationType>()
                .Select(type =>
                        {
                            var name = "Snippet " + type;
                            // group alternates 1, 0, 1 and so on across the enum values, so
                            // consecutive samples fall into Group 1 and Group 0 in turn.
                            group = (group + 1) % 2;
                            AtlasSavedQuery query = new AtlasSavedQuery();
                            query.Name = name;
                            return new SnippetNode(new SnippetFileInfo(query, name), new AtlasSnippet())
                                       {
                                           Title = name, SnippetType = type, IsVisible = true, DirectoryName = "Group " + group, Workspace = workspaceTitle
                                       };
                        })
                .ToList();
        }

        public static SnippetNode Create(string fileName, AtlasSnippet snippet)
        {
            SnippetFileInfo info = null;
            // A null or empty file name leaves File and Title null. Otherwise a saved query named
            // after the file name without its extension is wrapped with the given file name.
            if (!string.IsNullOrEmpty(fileName))
                info = new SnippetFileInfo(new AtlasSavedQuery {Name = Path.GetFileNameWithoutExtension(fileName)}, fileName);
            return new SnippetNode(info, snippet);
        }
    }
}
