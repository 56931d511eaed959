/*
 * Drives the dialog for adding or editing a step that runs an upload template. When adding a step,
 * it lists every upload query from the controller as UploadQueryItem rows. Selecting a row sets
 * SelectedUpload, which rebuilds the split-by column choices from that query's templates. When
 * editing, the statement's own query supplies the columns, and the stored split key is matched
 * back to one of them. Build checks the input with CanBuildStep, then writes the query, split key
 * and skip flag into the statement it was given. HasChanges compares the split choice with the
 * stored one.
 */
using System.Collections.ObjectModel;
using System.Linq;
using RalsaZo.Atlas.Common;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;
using RalsaZo.Atlas.Controls.MVM.Uploads;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders.StatementBuilderHost;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;


namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders
{
    public class UploadStatementBuilder : StatementBuilderBase, IUploadQueryItemCallback
    {
        /// <summary>
        /// Split-by choices, one per column across all templates of the current query; replaced
        /// rather than appended each time.
        /// </summary>
        public ObservableCollection<UploadColumnItem> UploadColumns { get; } = new ObservableCollection<UploadColumnItem>();
        /// <summary>
        /// Filled only when adding a step; while editing, the query is fixed and this stays empty.
        /// </summary>
        public ObservableCollection<UploadQueryItem> UploadQueries { get; } = new ObservableCollection<UploadQueryItem>();

        public UploadStatementBuilder(IAtlasController atlas, UploadStatementViewModel statement, bool isEditing, IStatementBuilderHost host)
            : base(host)
        {
            Atlas = atlas;
            Statement = statement;
            IsEditing = isEditing;

            // The next and previous commands are read once here from properties that build fresh
            // RelayCommands.
            Preview = new SnippetPreviewViewModel(atlas);
            Preview.NextCommand = PreviewNextCommand;
            Preview.PreviousCommand = PreviewPreviousCommand;
            PreviewPopup = new PopupViewModel();
            PreviewPopup.Content = Preview;

            // Copied from the statement in both modes; Build writes it back.
            SkipIfNoData = statement.Common.SkipIfNoData;

            if (isEditing)
            {
                // Columns come from the statement's own query, because no SelectedUpload exists
                // while editing.
                BuildSplitByColumns(statement.Common.UploadQuery);
                if (!string.IsNullOrWhiteSpace(statement.Common.SplitByColumnFieldKey))
                {
                    // Keys match without regard to case, so a stored key "AMOUNT" finds a column
                    // keyed "Amount". If nothing matches, IsSplitByColumn stays false, and the
                    // next Build stores an empty key.
                    SplitByColumn = UploadColumns.FirstOrDefault(col => col.Key.Equals(statement.Common.SplitByColumnFieldKey, System.StringComparison.InvariantCultureIgnoreCase));
                    if (SplitByColumn != null)
                    {
                        IsSplitByColumn = true;
                    }
                }
            }
            else
            {
                // Atlas can be null, as in the Sample builder; the list then stays empty.
                if (Atlas != null)
                {
                    UploadQueries.AddRange(Atlas.GetUploadQueries().Select(item =>
                    {
                        return new UploadQueryItem(item, this);
                    }));
                }
            }
        }

        private RelayCommand PreviewNextCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // With three items and the second selected, currentIndex is 1 and the item
                        // at index 2 is chosen. Setting its IsSelected calls OnSelected through
                        // the item's callback, which updates SelectedUpload before the preview
                        // reloads.
                        int currentIndex = UploadQueries.IndexOf(SelectedUpload);
                        UploadQueryItem nextItem = UploadQueries[currentIndex + 1];
                        nextItem.IsSelected = true;
                        Preview.LoadUploadQuery(nextItem.UploadQuery);
                    }
                    catch (System.Exception e)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when navigating to next upload template", e);
                    }
                }, () =>
                {
                    // Enabled only while a listed item is selected and it is not the last, which
                    // keeps currentIndex + 1 within range.
                    return SelectedUpload != null
                        && UploadQueries.Contains(SelectedUpload)
                        && UploadQueries.Last() != SelectedUpload;
                });
            }
        }

        private RelayCommand PreviewPreviousCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        int currentIndex = UploadQueries.IndexOf(SelectedUpload);
                        UploadQueryItem nextItem = UploadQueries[currentIndex - 1];
                        nextItem.IsSelected = true;
                        Preview.LoadUploadQuery(nextItem.UploadQuery);
                    }
                    catch (System.Exception e)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when navigating to previous upload template", e);
                    }
                }, () =>
                {
                    // Mirrors the next command: it is disabled on the first item, so currentIndex
                    // - 1 never drops below zero.
                    return SelectedUpload != null
                        && UploadQueries.Contains(SelectedUpload)
                        && UploadQueries.First() != SelectedUpload;
                });
            }
        }


        private IAtlasController Atlas { get; set; }
        private UploadStatementViewModel Statement { get; set; }
        private bool IsEditing { get; set; }
        public override string Title { get { return "Run Upload"; } }

        private UploadQueryItem _selectedUpload;

        public UploadQueryItem SelectedUpload
        {
            get { return _selectedUpload; }
            set
            {
                // On a real change, the old split column is cleared because it belongs to the
                // previous query's columns. IsSplitAllowed is raised again because it depends on
                // SelectedUpload.
                if (Set(() => SelectedUpload, ref _selectedUpload, value))
                {
                    SplitByColumn = null;
                    if (value != null)
                    {
                        var query = value.UploadQuery;
                        BuildSplitByColumns(query);
                    }
                    RaisePropertyChanged(() => IsSplitAllowed);
                }
            }
        }

        private void BuildSplitByColumns(UploadQuery uploadQuery)
        {
            // Flattens every column of every template in the query. A query with two templates of
            // three columns each gives six items, and a key used in both templates appears twice.
            var collection = from t in uploadQuery.UploadTemplates
                             from c in t.Columns
                             select new UploadColumnItem(Atlas.State)
                             {
                                 Name = c.Field.Name,
                                 Label = c.Field.Label,
                                 Key = c.FieldKey
                             };
            // Clearing first keeps only the current query's columns in the list.
            UploadColumns.Clear();
            UploadColumns.AddRange(collection);
        }

        private bool _isSplitByColumn;
        private bool _skipIfNoData;
        private UploadColumnItem _splitByColumn;

        public bool IsSplitByColumn
        {
            get { return _isSplitByColumn; }
            set { Set(() => IsSplitByColumn, ref _isSplitByColumn, value); }
        }

        public bool SkipIfNoData
        {
            get { return _skipIfNoData; }
            set { Set(() => SkipIfNoData, ref _skipIfNoData, value); }
        }

        public bool IsSplitAllowed
        {
            get
            {
                // While editing, the query is fixed, so splitting is always offered; when adding,
                // it is offered only after a query is picked.
                return IsEditing || SelectedUpload != null;
            }
        }


        public UploadColumnItem SplitByColumn
        {
            get { return _splitByColumn; }
            set { Set(() => SplitByColumn, ref _splitByColumn, value); }
        }

        public static UploadStatementBuilder Sample
        {
            get
            {
                // Builds with no controller and the null host, adds three sample queries, then
                // selects the second through SelectedUpload.
                UploadStatementBuilder builder = new UploadStatementBuilder(null, new UploadStatementViewModel(), false, NullStatementBuilderHost.Sample);
                builder.UploadQueries.Add(new UploadQueryItem(NewUploadQuery.CreateSampleUploadQuery("Upload 1"), builder));
                builder.UploadQueries.Add(new UploadQueryItem(NewUploadQuery.CreateSampleUploadQuery("Upload 2"), builder));
                builder.UploadQueries.Add(new UploadQueryItem(NewUploadQuery.CreateSampleUploadQuery("Upload 3"), builder));
                builder.SelectedUpload = builder.UploadQueries[1];
                return builder;
            }
        }

        public override bool Build(out StatementViewModel result, out string error)
        {
            error = null;
            result = null;
            // Validation runs first, so later steps can assume a selected upload when adding and a
            // chosen column when splitting.
            if (!CanBuildStep(out error))
            {
                return false;
            }

            var statement = Statement;
            if (!IsEditing)
            {
                // Only a new step takes a query; it stores what ObjectCopier.Clone returns for the
                // selected item's query. When editing, the query already on the statement stays.
                Statement.Common.UploadQuery = ObjectCopier.Clone(SelectedUpload.UploadQuery);
            }
            if (IsSplitByColumn)
            {
                // The null branch is not reached after CanBuildStep passes, because splitting
                // without a column fails validation. The other paths store an empty key, which the
                // constructor and HasChanges read as no split.
                if (SplitByColumn != null)
                {
                    statement.Common.SplitByColumnFieldKey = SplitByColumn.Key;
                }
                else
                {
                    statement.Common.SplitByColumnFieldKey = string.Empty;
                }
            }
            else
            {
                statement.Common.SplitByColumnFieldKey = string.Empty;
            }

            statement.Common.SkipIfNoData = SkipIfNoData;
            // The statement given to the constructor is updated in place and returned; no new view
            // model is created.
            result = statement;
            error = null;
            return true;
        }

        public override bool CanBuildStep(out string error)
        {
            if (!IsEditing)
            {
                if (SelectedUpload == null)
                {
                    error = "Must select an upload query.";
                    return false;
                }
            }

            if (IsSplitByColumn)
            {
                if (SplitByColumn == null)
                {
                    error = "Must pick a split-by column.";
                    return false;
                }
            }
            error = null;
            return true;
        }

        public override bool HasChanges()
        {
            string error;
            if (!CanBuildStep(out error))
            {
                // Input that cannot be built counts as a change, so an incomplete form is never
                // reported as unchanged.
                return true;
            }

            string statementSplitByColumnField = Statement.Common.SplitByColumnFieldKey;
            // A null, empty or blank stored key means the statement is not split.
            bool statementIsSplitByColumn = !string.IsNullOrWhiteSpace(statementSplitByColumnField);

            if (IsSplitByColumn != statementIsSplitByColumn)
            {
                return true;
            }

            if (IsSplitByColumn)
            {
                // string.Equals ignores case here, as the constructor's match does. SplitByColumn?.Key
                // yields null when no column is set, which differs from any non-blank stored key.
                if (!string.Equals(SplitByColumn?.Key, statementSplitByColumnField, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public void OnPreviewQuery(UploadQueryItem item)
        {
            Preview.LoadUploadQuery(item.UploadQuery);
            PreviewPopup.IsOpen = true;
        }

        public void OnSelected(UploadQueryItem query)
        {
            // Called by an item when it turns selected; clearing the previous item's flag keeps a
            // single selection. Clearing does not call back, because items report only a change to
            // true.
            if (SelectedUpload != null && SelectedUpload != query)
            {
                SelectedUpload.IsSelected = false;
            }
            SelectedUpload = query;
        }

        private SnippetPreviewViewModel Preview { get; set; }
        public PopupViewModel PreviewPopup { get; set; }
    }
}
