/*
 * Runs the dialog that adds a new batch step. The constructor turns every known statement type
 * into an empty editor through the supplied NewStatementBuilderFactory. It preselects the upload
 * editor if there is one, otherwise the first editor, otherwise none. Help follows the selected
 * editor. Add builds a step from the selected editor, passes it to the callback and raises
 * CloseRequest so the view can close the dialog; a build that returns false keeps the dialog open.
 */
namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Forms
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using Atlas.Common.PCL.Batch.Statements;
    using Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;
    using Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders;
    using Atlas.Controls.MVM.Common;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class AddBatchStepViewModel : ViewModelBase, IViewModelDialog, IHelpSource
    {
        private StatementBuilderBase _selectedBuilder;

        public static SampleBuilder Sample
        {
            get
            {
                return new SampleBuilder();
            }
        }

        public ObservableCollection<StatementBuilderBase> StatementBuilders { get; } = new ObservableCollection<StatementBuilderBase>();

        private AddBatchStepViewModel() //for Sample
        {
            this.NewStatementBuilderFactory = new NewStatementBuilderFactory(null, null, null, null, null, StepBuilders.StatementBuilderHost.NullStatementBuilderHost.Sample);
            var stats = Statement.GetKnownStatementInstances();
            var buildersFactory = this.GetStatementBuilderFactory();
            var builders = stats.Select(stat => buildersFactory.BuildBuilder(stat));
            this.StatementBuilders.AddRange(builders);

            this.SelectedBuilder = this.StatementBuilders.OfType<UploadStatementBuilder>().FirstOrDefault() ?? this.StatementBuilders.FirstOrDefault();
        }

        public AddBatchStepViewModel(
            NewStatementBuilderFactory newStatementBuilderFactory,
            IAtlasController atlas,
            Action<StatementViewModel> addStepCallback
        )
        {
            this.NewStatementBuilderFactory = newStatementBuilderFactory;
            this.Atlas = atlas;
            this.Atlas.AtlasAddIn.GetBatchStatementExecutionHost();
            this.AddStepCallback = addStepCallback;

            // ToList calls GetKnownStatementInstances only once, so each known statement yields
            // exactly one builder.
            var stats = Statement.GetKnownStatementInstances().ToList();
            var buildersFactory = newStatementBuilderFactory;
            var builders = stats.Select(stat => buildersFactory.BuildBuilder(stat));
            this.StatementBuilders.AddRange(builders);

            // With builders X, Upload and Y, the upload builder is chosen; with X and Y, X is
            // chosen. With no builders, SelectedBuilder stays null and AddStepCommand is disabled.
            this.SelectedBuilder = this.StatementBuilders.OfType<UploadStatementBuilder>().FirstOrDefault() ?? this.StatementBuilders.FirstOrDefault();
        }

        private NewStatementBuilderFactory NewStatementBuilderFactory { get; }
        private IAtlasController Atlas { get; }
        private Action<StatementViewModel> AddStepCallback { get; }

        private NewStatementBuilderFactory GetStatementBuilderFactory()
        {
            return this.NewStatementBuilderFactory;
        }

        /// <summary>
        /// The ?? fallback gives bindings HelpViewModel.Empty instead of null when nothing is
        /// selected or the selected builder has no help.
        /// </summary>
        public HelpViewModel Help => this.SelectedBuilder?.Help ?? HelpViewModel.Empty;

        public StatementBuilderBase SelectedBuilder
        {
            get => this._selectedBuilder;
            set
            {
                // Set returns true only when the value actually changes, so Help is raised only on
                // a real change of selection. Help has no setter of its own and would not refresh
                // without this.
                if (this.Set(() => this.SelectedBuilder, ref this._selectedBuilder, value))
                {
                    this.RaisePropertyChanged(() => this.Help);
                }
            }
        }

        public RelayCommand AddStepCommand
        {
            get
            {
                return new RelayCommand
                (
                    () =>
                    {
                        try
                        {
                            // Only the success flag is read; the error message is dropped, and a
                            // false result leaves the dialog open with no message.
                            if (this.SelectedBuilder.Build(out var statement, out _))
                            {
                                statement.InvalidateBinding();
                                this.AddStepCallback(statement);
                                // Close comes after the callback, so the new step is handed over
                                // before the view is asked to close.
                                this.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            this.Atlas.View.ShowErrorMessage("Failed to build step", ex);
                        }
                    },
                    () => this.SelectedBuilder != null && this.SelectedBuilder.CanBuildStep(out _)
                );
            }
        }

        /// <summary>
        /// The view subscribes to this to close its window; with no subscriber, Close does nothing.
        /// </summary>
        public event Action CloseRequest;

        private void Close()
        {
            this.CloseRequest?.Invoke();
        }

        /// <summary>
        /// Supplies design-time instances built through the private parameterless constructor.
        /// </summary>
        public class SampleBuilder
        {
            private AddBatchStepViewModel CreateSample()
            {
                var vm = new AddBatchStepViewModel();
                return vm;
            }

            public AddBatchStepViewModel Upload
            {
                get
                {
                    return TryRun(() =>
                    {
                        var r = this.CreateSample();
                        var b = (UploadStatementBuilder)r.GetStatementBuilderFactory().BuildBuilder(new UploadStatementViewModel());
                        var query = Uploads.NewUploadQuery.CreateSampleUploadQuery("");
                        query.Title = "Upload 1";
                        b.UploadQueries.Add(new UploadQueryItem(query, b));
                        var query2 = Uploads.NewUploadQuery.CreateSampleUploadQuery("");
                        query2.Title = "Upload 2";
                        b.UploadQueries.Add(new UploadQueryItem(query2, b));
                        b.SelectedUpload = b.UploadQueries.First();
                        b.IsSplitByColumn = true;
                        r.StatementBuilders.Add(b);
                        r.SelectedBuilder = b;
                        return r;
                    });
                }
            }

            /// <summary>
            /// Any failure is rethrown as a plain Exception whose message is the original
            /// exception's full text, stack trace included.
            /// </summary>
            private static T TryRun<T>(Func<T> action)
            {
                try
                {
                    return action.Invoke();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
    }
}
