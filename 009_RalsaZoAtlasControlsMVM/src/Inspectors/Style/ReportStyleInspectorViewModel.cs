/*
 * Keeps one node per output column and per grouping level of a report, mirrors the report's own
 * collections, and turns button clicks and drag drops into reorder, move and copy calls on the
 * query view model. Every change to the report's collections rebuilds the node lists. The rebuild
 * reuses nodes already made for the same field or group, so their state carries over. Commands
 * never edit the node lists directly: they find the item's index in the report and call the query
 * view model, and the collection change that follows brings the nodes back in step. Failures are
 * shown as error messages instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors.Style
{
    public class ReportStyleInspectorViewModel : StyleInspectorBaseViewModel, IReportColumnNodeCallback, IReportGroupNodeCallback
    {
        /// <summary>
        /// With a null query view model, or one without a report, no lists are built and no
        /// handlers are attached, so OutputColumns and Groups stay null unless they are set
        /// afterwards, as the sample builder does.
        /// </summary>
        public ReportStyleInspectorViewModel(IAtlasController atlas, IInspectorEditField callback, ClientQueryVM queryVm)
            : base(atlas, callback)
        {
            QueryVm = queryVm;
            if (queryVm != null && queryVm.Report != null)
            {
                Report = queryVm.Report;
                // Both lists must exist before the first build, because each build reads the
                // current list to find nodes it can reuse.
                this.OutputColumns = new ObservableCollection<ReportColumnNode>();
                this.Groups = new ObservableCollection<ReportGroupNode>();

                // The weak event manager keeps the report's collection from holding a strong
                // reference to this inspector. A change of any kind rebuilds the whole column
                // list.
                System.Collections.Specialized.CollectionChangedEventManager.AddHandler(this.Report.OutputColumns, (a, b) => BuildOutputColumns());
                BuildOutputColumns();

                System.Collections.Specialized.CollectionChangedEventManager.AddHandler(this.Report.Groups, (a, b) => BuildGroups());
                BuildGroups();
            }

            // Closing the popup takes every group and column node out of edit mode.
            this.Popup.CloseAction = () =>
            {
                foreach (var editField in GetEditFields())
                {
                    editField.IsEditing = false;
                }
            };
        }

        public ClientQueryVM QueryVm { get; set; }

        /// <summary>
        /// Each read gives a fresh builder, so a flag set through NoGroups applies only to that
        /// chain, as in Sample.NoGroups.Inspector.
        /// </summary>
        public static SampleBuilder Sample
        {
            get { return new SampleBuilder(); }
        }

        public class SampleBuilder
        {
            private bool _hasGrouping = true;
            /// <summary>
            /// Clears the grouping flag and returns the same builder so the chain can go on.
            /// </summary>
            public SampleBuilder NoGroups
            {
                get
                {
                    this._hasGrouping = false;
                    return this;
                }
            }
            public ReportStyleInspectorViewModel Inspector
            {
                get
                {
                    // Made with a null controller, callback and query view model, so no report is
                    // bound and the lists are filled by hand below. Nodes made here get no move,
                    // group or ungroup actions.
                    var vm = new ReportStyleInspectorViewModel(null, null, null);

                    List<FieldVM> columns;
                    NewDataSource dataSource;
                    FieldVM.CreateSamples(out dataSource, out columns);

                    if (_hasGrouping)
                    {
                        vm.OutputColumns = new ObservableCollection<ReportColumnNode>(columns.Select(f => new ReportColumnNode(vm) { Field = f }));
                        // The first three sample columns each become a grouping level.
                        vm.Groups = new ObservableCollection<ReportGroupNode>(columns.Take(3).Select(f => new NewReportGroup() { Column = f }).Select(g => new ReportGroupNode(g, vm)));
                    }
                    else
                    {
                        vm.OutputColumns = new ObservableCollection<ReportColumnNode>(columns.Select(f => new ReportColumnNode(vm) { Field = f }));
                        vm.Groups = new ObservableCollection<ReportGroupNode>();
                    }

                    // Marks the first column, and further down the first group, as once visible
                    // but now hidden.
                    vm.OutputColumns[0].Field.StyleProperties.WasVisible = true;
                    vm.OutputColumns[0].Field.StyleProperties.IsVisible = false;

                    if (_hasGrouping)
                    {
                        vm.Groups[0].Field.StyleProperties.WasVisible = true;
                        vm.Groups[0].Field.StyleProperties.IsVisible = false;
                    }

                    return vm;
                }
            }
        }

        private PopupViewModel _popup = new PopupViewModel();
        public PopupViewModel Popup
        {
            get { return _popup; }
            set { Set(() => Popup, ref _popup, value); }
        }
        public NewReport Report { get; set; }

        private ObservableCollection<ReportColumnNode> _outputColumns;
        public ObservableCollection<ReportColumnNode> OutputColumns
        {
            get { return _outputColumns; }
            set { Set(() => OutputColumns, ref _outputColumns, value); }
        }

        private ObservableCollection<ReportGroupNode> _groups;
        public ObservableCollection<ReportGroupNode> Groups
        {
            get { return _groups; }
            set { Set(() => Groups, ref _groups, value); }
        }

        private void BuildGroups()
        {
            // ToDictionary throws on a repeated key, so each group may appear only once. Nodes
            // whose group has left the report drop out, because only Report.Groups is walked.
            var lookup = Groups.ToDictionary(g => g.Group);
            var list = from g in Report.Groups
                       select GetGroup(lookup, g);
            Groups = new ObservableCollection<ReportGroupNode>(list);
        }

        /// <summary>
        /// Returns the existing node for the group if there is one. Otherwise it makes a node wired
        /// to ungroup and to move up or down, with the move commands enabled by the index checks
        /// below.
        /// </summary>
        private ReportGroupNode GetGroup(Dictionary<NewReportGroup, ReportGroupNode> lookup, NewReportGroup group)
        {
            ReportGroupNode field;
            lookup.TryGetValue(group, out field);
            if (field == null)
            {
                field = new ReportGroupNode(group, this)
                {
                    UngroupAction = UngroupColumn,
                    MoveUp = new CommandAction<ReportGroupNode>(MoveGroupUp, CanMoveGroupUp),
                    MoveDown = new CommandAction<ReportGroupNode>(MoveGroupDown, CanMoveGroupDown),
                };
            }
            return field;
        }

        /// <summary>
        /// Finds the group's position in the report and asks the query view model to turn that
        /// grouping level back into an output column.
        /// </summary>
        private void UngroupColumn(ReportGroupNode group)
        {
            try
            {
                var columnIndex = GetGroupIndex(group);
                QueryVm.MoveReportGroupToColumns(columnIndex);
            }
            catch (Exception ex)
            {
                this.Atlas.ShowErrorMessage("Failed to ungroup column", ex);
            }
        }

        private void BuildOutputColumns()
        {
            // Uses the same reuse scheme as BuildGroups, keyed on the field object, so a node's
            // own state survives a reorder.
            var lookup = OutputColumns.ToDictionary(item => item.Field);
            var list = from c in Report.OutputColumns
                       select GetColumn(lookup, c);

            OutputColumns = new ObservableCollection<ReportColumnNode>(list);
        }

        private ReportColumnNode GetColumn(Dictionary<IOutputField, ReportColumnNode> lookup, IOutputField column)
        {
            ReportColumnNode field;
            lookup.TryGetValue(column, out field);
            if (field == null)
            {
                field = new ReportColumnNode(this)
                {
                    Field = column,
                    GroupAction = MoveCopyColumnToGroup,
                    MoveUp = new CommandAction<ReportColumnNode>(MoveColumnUp, CanMoveColumnUp),
                    MoveDown = new CommandAction<ReportColumnNode>(MoveColumnDown, CanMoveColumnDown)
                };
            }
            return field;
        }

        /// <summary>
        /// isMove selects MoveReportColumnToGroup, and false selects CopyReportColumnToGroup. Both
        /// take the column's index in Report.OutputColumns, not its place in the node list.
        /// </summary>
        private void MoveCopyColumnToGroup(ReportColumnNode column, bool isMove)
        {
            try
            {
                var index = GetColumnIndex(column);
                if (isMove)
                {
                    QueryVm.MoveReportColumnToGroup(index);
                }
                else
                {
                    QueryVm.CopyReportColumnToGroup(index);
                }
            }
            catch (Exception ex)
            {
                this.Atlas.ShowErrorMessage("Failed to move/copy column to groups", ex);
            }
        }

        /// <summary>
        /// The layouts offered for a report, as a new array on each read.
        /// </summary>
        public ReportLayout[] Layouts
        {
            get
            {
                return new[] { ReportLayout.OutlineWithSubtotals, ReportLayout.Tabular };
            }
        }

        /// <summary>
        /// Starts editing a column through the base class's EditField. A failure shows an error
        /// instead of propagating.
        /// </summary>
        public void OnEditColumn(ReportColumnNode column)
        {
            try
            {
                Edit(column);
            }
            catch (Exception ex)
            {
                this.Atlas.ShowErrorMessage("Failed to edit column", ex);
            }
        }

        private void Edit(IEditField editField)
        {
            EditField(editField);
        }

        /// <summary>
        /// Moves the column one place earlier, for example from index 2 to 1. The button is enabled
        /// only while CanMoveColumnUp holds.
        /// </summary>
        private void MoveColumnUp(ReportColumnNode column)
        {
            try
            {
                int index = GetColumnIndex(column);
                QueryVm.MoveReportColumns(index, index - 1);
            }
            catch (Exception ex)
            {
                this.Atlas.ShowErrorMessage("Failed to move column up", ex);
            }
        }

        /// <summary>
        /// False for the first column, and also for a node whose field is no longer in the report,
        /// since IndexOf then gives -1.
        /// </summary>
        private bool CanMoveColumnUp(ReportColumnNode column)
        {
            return GetColumnIndex(column) > 0;
        }

        private void MoveColumnDown(ReportColumnNode column)
        {
            try
            {
                int index = GetColumnIndex(column);
                QueryVm.MoveReportColumns(index, index + 1);
            }
            catch (Exception ex)
            {
                this.Atlas.ShowErrorMessage("Failed to move column down", ex);
            }
        }

        /// <summary>
        /// With four columns, the one at index 3 gives 3 &lt; 3, so moving down is disabled for the
        /// last column.
        /// </summary>
        private bool CanMoveColumnDown(ReportColumnNode column)
        {
            return GetColumnIndex(column) < Report.OutputColumns.Count - 1;
        }

        private void MoveGroupUp(ReportGroupNode column)
        {
            try
            {
                int index = GetGroupIndex(column);
                QueryVm.MoveReportGroups(index, index - 1);
            }
            catch (Exception ex)
            {
                this.Atlas.ShowErrorMessage("Failed to move group up", ex);
            }
        }

        /// <summary>
        /// Same rule as for columns: false for the first group and for a group no longer in the
        /// report.
        /// </summary>
        private bool CanMoveGroupUp(ReportGroupNode column)
        {
            return GetGroupIndex(column) > 0;
        }

        private void MoveGroupDown(ReportGroupNode column)
        {
            try
            {
                int index = GetGroupIndex(column);
                QueryVm.MoveReportGroups(index, index + 1);
            }
            catch (Exception ex)
            {
                this.Atlas.ShowErrorMessage("Failed to move group down", ex);
            }
        }

        private bool CanMoveGroupDown(ReportGroupNode column)
        {
            // With two groups, the one at index 1 gives 1 < 1, so the last group cannot move down.
            return GetGroupIndex(column) < Report.Groups.Count - 1;
        }

        /// <summary>
        /// Groups come first, then output columns. This is the set that the popup's close action
        /// takes out of edit mode.
        /// </summary>
        protected override List<IEditField> GetEditFields()
        {
            return Groups.Cast<IEditField>().Concat(OutputColumns).ToList();
        }

        public void OnEditGroup(ReportGroupNode group)
        {
            Edit(group);
        }

        /// <summary>
        /// Drag channel names tell which list a drag started in.
        /// </summary>
        private const string DRAG_OUTPUT = "Output";
        private const string DRAG_GROUP = "Group";

        /// <summary>
        /// Handles drops onto the group list. A drag from the group list reorders grouping levels,
        /// and a drag from the output list moves that column into the groups; any other channel
        /// does nothing. From and To are positions in the node lists and are turned into report
        /// indices through each node's model object.
        /// </summary>
        public RelayCommand<DragMoveParameter2> MoveToGroupCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter2>(move =>
                {
                    try
                    {
                        switch (move.DragChannel)
                        {
                            case DRAG_GROUP:
                                {
                                    int moveFrom = GetGroupIndex(Groups[move.From]);
                                    int moveTo = GetGroupIndex(Groups[move.To]);

                                    QueryVm.MoveReportGroups(moveFrom, moveTo);
                                }
                                break;
                            case DRAG_OUTPUT:
                                {
                                    MoveCopyColumnToGroup(OutputColumns[move.From], true);
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.View.ShowErrorMessage("Unexpected error when moving group columns", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Handles drops onto the output list, mirroring MoveToGroupCommand: a drag within the list
        /// reorders columns, and a dragged group is turned back into a column.
        /// </summary>
        public RelayCommand<DragMoveParameter2> MoveToOutputCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter2>(move =>
                {
                    try
                    {
                        switch (move.DragChannel)
                        {
                            case DRAG_OUTPUT:
                                {
                                    int columnIndex = GetColumnIndex(OutputColumns[move.From]);
                                    int targetIndex = GetColumnIndex(OutputColumns[move.To]);
                                    QueryVm.MoveReportColumns(columnIndex, targetIndex);
                                }
                                break;
                            case DRAG_GROUP:
                                {
                                    var groupIndex = GetGroupIndex(Groups[move.From]);
                                    QueryVm.MoveReportGroupToColumns(groupIndex);
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.View.ShowErrorMessage("Unexpected error when moving report columns", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Looks the group up through QueryVm.Report and gives -1 if the group is no longer there.
        /// </summary>
        private int GetGroupIndex(ReportGroupNode groupNode)
        {
            return QueryVm.Report.Groups.IndexOf(groupNode.Group);
        }

        /// <summary>
        /// Index of the node's field in the report's output columns, or -1 if it is absent.
        /// </summary>
        private int GetColumnIndex(ReportColumnNode reportColumnNode)
        {
            return Report.OutputColumns.IndexOf(reportColumnNode.Field);
        }
    }
}
