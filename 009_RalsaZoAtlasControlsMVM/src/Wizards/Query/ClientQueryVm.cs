/*
 * Coordinates a query wizard's master queries, each owning server queries and output fields, with
 * an optional report presentation built from those fields. Server queries and, in formula mode,
 * output fields are exposed as flattened snapshots rebuilt on every read, so changes must go
 * through the owning master query's collections. Adding or removing an output field updates the
 * master query, the server query's selection, table relations, dependent calculated formulas and
 * the report's columns. Report edits such as moving columns or groups suspend collection events,
 * change the report, rebuild the output fields and then each data source's fields from the report,
 * and resume events in reverse order. Changing the presentation type either keeps the current
 * presentation or builds a new report that reselects every data-source field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.Model;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// Holds every master query and derives server queries, output fields, relation validity and
    /// report layout from them.
    /// </summary>
    public class ClientQueryVM : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Subscribed with the weak CollectionChangedEventManager in the constructor, so any add or
        /// remove here rewires the server-query handlers below.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<MasterQueryVM> MasterQueryVms { get; } = new System.Collections.ObjectModel.ObservableCollection<MasterQueryVM>();

        public ClientQueryVM()
        {
            CollectionChangedEventManager.AddHandler(MasterQueryVms, OnMasterQueriesChanged);
        }

        /// <summary>
        /// On any change, every master's server-query collection is unsubscribed and resubscribed,
        /// so each collection ends up with exactly one handler and repeated changes never stack
        /// duplicates.
        /// </summary>
        void OnMasterQueriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var masterQueryVm in MasterQueryVms)
            {
                CollectionChangedEventManager.RemoveHandler(masterQueryVm.ServerQueryVms, OnQueriesCollectionChanged);
                CollectionChangedEventManager.AddHandler(masterQueryVm.ServerQueryVms, OnQueriesCollectionChanged);
            }
        }

        public bool[] ExpansionState { get; set; }

        /// <summary>
        /// Clears the back-reference on removed server queries, then resets it to this instance on
        /// every server query across all masters, not only the ones just added.
        /// </summary>
        void OnQueriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.OldItems!=null)
                foreach (ServerQueryVM query in e.OldItems.OfType<ServerQueryVM>())
                    query.ClientQueryVm = null;

            foreach (ServerQueryVM query in ServerQueryVms)
                query.ClientQueryVm = this;
        }

        /// <summary>
        /// The copy is placed in whichever master its own MasterQueryVmId names, and
        /// MasterQueryIndexGet throws if no master has that id; each selected field of the copy is
        /// then registered as an output field at that explicit index.
        /// </summary>
        public void DuplicateServerQuery(ServerQueryVM serverQueryVm)
        {
            var newQuery = serverQueryVm.Duplicate();

            var masterIndex = MasterQueryIndexGet(newQuery.MasterQueryVmId);
            MasterQueryVms[masterIndex].ServerQueryVms.Add(newQuery);

            foreach (var field in newQuery.SelectedFields)
                OnAddOutputField(field,masterIndex);
        }

        /// <summary>
        /// Takes a snapshot of the selected fields, so the loop is unaffected by whatever
        /// RemoveOutputField does to SelectedFields while it runs.
        /// </summary>
        public void DeleteServerQuery(ServerQueryVM serverQueryVm)
        {
            var toRemove = new List<FieldVM>(serverQueryVm.SelectedFields);

            foreach (FieldVM field in toRemove)
                RemoveOutputField(field);

            var masterIndex = MasterQueryIndexGet(serverQueryVm.MasterQueryVmId);
            MasterQueryVms[masterIndex].ServerQueryVms.Remove(serverQueryVm);

            //ensure no dangling relationships
            var firstQuery = ServerQueryVms.FirstOrDefault();

            if (firstQuery != null)
                firstQuery.Relation = null;

            // Recomputes IsInUse and IsMissingLink for the remaining output fields and notifies
            // AreLinksValid, after both the field removals and the first-query relation reset.
            EvaluateRelationStates();
        }

        /// <summary>
        /// Recurses depth first, so child data sources and their fields are removed before the
        /// parent's own fields and before the parent is detached from the server query.
        /// </summary>
        public void DeleteDataSource(ServerQueryVM serverQueryVm, NewDataSource dataSource)
        {
            foreach (NewDataSource childDataSource in dataSource.ChildDataSources)
                DeleteDataSource(serverQueryVm, childDataSource);

            var toRemove = new List<FieldVM>(dataSource.Fields);

            foreach (FieldVM field in toRemove)
                RemoveOutputField(field);

            serverQueryVm.RemoveDataSource(dataSource);
        }

        #endregion

        #region Presentation

        public NewPresentationBase Presentation { get; set; }

        /// <summary>
        /// Null whenever the presentation is not a NewReport; the report-editing methods below test
        /// this before touching groups or columns.
        /// </summary>
        public NewReport Report => Presentation as NewReport;

        /// <summary>
        /// Type and every server query's Type are assigned before the old-to-new pair is checked; a
        /// rejected conversion restores the old Type on both, then rethrows. Matrix and pivot may
        /// switch between themselves with no rebuild, while list, summary and lookup may only
        /// become list or summary, which builds a new report.
        /// </summary>
        public void SwitchType(QueryPresentationType newType)
        {
            var oldType = Type;

            Type = newType;

            foreach (ServerQueryVM serverQuery in ServerQueryVms)
                serverQuery.Type = Type;

            try
            {
            switch (oldType)
            {
                case QueryPresentationType.ReportMatrix:
                case QueryPresentationType.ReportPivotTable:
                    switch (newType)
                    {
                        case QueryPresentationType.ReportMatrix:
                        case QueryPresentationType.ReportPivotTable:
                            break;
                        case QueryPresentationType.ReportList:
                        case QueryPresentationType.ReportSummary:
                            SwitchToReport(newType); ////replace presentation with a report
                            return;

                        default:
                            throw new ArgumentOutOfRangeException(
                                $"Cannot convert {oldType} to {newType}", newType, null);
                    }

                    break;
                case QueryPresentationType.ReportList:
                case QueryPresentationType.ReportSummary:
                    if (newType == QueryPresentationType.ReportList ||
                        newType == QueryPresentationType.ReportSummary)
                        SwitchToReport(newType); ////replace presentation with a report
                    else
                        throw new ArgumentOutOfRangeException(
                            $"Cannot convert {oldType} to {newType}", newType, null);
                    return;

                case QueryPresentationType.Lookup:
                    if (newType == QueryPresentationType.ReportList ||
                        newType == QueryPresentationType.ReportSummary)
                        SwitchToReport(newType); ////replace presentation with a report
                    else
                        throw new ArgumentOutOfRangeException(
                            $"Cannot convert {oldType} to {newType}", newType, null);
                    return;

                // Balance and Table accept any new type and keep the current presentation; only
                // the Type values change.
                case QueryPresentationType.Balance:
                case QueryPresentationType.Table:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            }
            catch (ArgumentOutOfRangeException)
            {
                Type = oldType;

                foreach (ServerQueryVM serverQuery in ServerQueryVms)
                    serverQuery.Type = oldType;

                throw;
            }
        }

        void OutputFieldsClear()
        {
            foreach (MasterQueryVM query in MasterQueryVms)
                query.OutputFields.Clear();
        }

        /// <summary>
        /// Each column goes to the master whose Id equals its MasterQueryVmId; an unknown id throws
        /// from MasterQueryIndexGet.
        /// </summary>
        void OutputFieldsAdd(IEnumerable<IOutputField> columns)
        {            
            foreach (var col in columns)
                MasterQueryVms[MasterQueryIndexGet(col.MasterQueryVmId)].OutputFields.Add(col);
        }

        /// <summary>
        /// Suspend and resume here both act on the previous report, because Presentation is
        /// replaced only after events resume. When IsFormula is false OutputFields returns only the
        /// first master's list, so only that master's calculated fields are kept and only its
        /// fields become report columns.
        /// </summary>
        private void SwitchToReport(QueryPresentationType newType)
        {
            var newReport = ReportRetainStyle();

            //these are rebuilt all over the place - so suspend events
            SuspendAllEvents();

            //get calcs now - selecting output field will automatically re-set the formula variable to be ok
            var calcs = OutputFields.OfType<CalculatedField>().ToList();

            OutputFieldsClear();

            //and then select the columns from each datasource - these will be of type Field, but assigning them to 
            //presentation should cause the to update it's type again
            foreach (ServerQueryVM query in ServerQueryVms)
            {
                query.SelectedFields.Clear();
                query.SelectedFields.AddRange(query.DataSources.SelectMany(ds => ds.Fields));
                // Every field of every data source becomes selected, and calculated fields are
                // appended afterwards, so in each master the plain fields precede the calculated
                // ones.
                MasterQueryVms[MasterQueryIndexGet(query.MasterQueryVmId)].OutputFields.AddRange(query.SelectedFields);
            }

            OutputFieldsAdd(calcs);

            foreach (var col in OutputFields)
            {
                newReport.OutputColumns.Add(col);

                var field = col as FieldVM;

                // For a summary, numeric columns whose aggregation is None get Sum for the
                // field's data aggregation (FieldVM only) and for the total aggregation; values
                // already set are kept.
                if (newType == QueryPresentationType.ReportSummary)
                {
                    if (col.IsNumeric)
                    {
                        if (field?.DataProperties.Aggregation == Aggregation.None)
                            field.DataProperties.Aggregation = Aggregation.Sum;

                        if (col.StyleProperties.TotalAggregation == Aggregation.None)
                            col.StyleProperties.TotalAggregation = Aggregation.Sum;
                    }
                }
                else
                {
                    //if switched from summary - set all aggregations off
                    if (field != null)
                        field.DataProperties.Aggregation = Aggregation.None;
                }
            }

            ResumeAllEvents();

            Presentation = newReport;
        }

        /// <summary>
        /// Carries the retain-full-format, interactive and insert-type settings over from the
        /// current report; with no current report the new one keeps its defaults.
        /// </summary>
        private NewReport ReportRetainStyle()
        {
            NewReport newReport = new NewReport();

            if (Presentation is NewReport currReport)
            {
                newReport.Properties.IsRetainFullFormat = currReport.Properties.IsRetainFullFormat;
                newReport.Properties.IsInteractive = currReport.Properties.IsInteractive;
                newReport.Properties.ReportInsertType = currReport.Properties.ReportInsertType;
            }

            return newReport;
        }

        /// <summary>
        /// The master id is chosen in order: the given master, else the field's existing non-empty
        /// id, else the first master, which throws if MasterQueryVms is empty. A null master passes
        /// -1 on, which tells OnAddOutputField to resolve the index from the id.
        /// </summary>
        public void AddOutputField(IOutputField output, MasterQueryVM masterQueryVm = null)
        {
            (output as FieldVM)?.DataSource.ServerQueryVm.AddField(output as FieldVM);
            if (masterQueryVm != null)
                output.MasterQueryVmId = masterQueryVm.Id;
            else if (output.MasterQueryVmId.Equals(default(Guid)))
                output.MasterQueryVmId = MasterQueryVms[0].Id;
            OnAddOutputField(output, MasterQueryIndexGet(masterQueryVm));
        }

        /// <summary>
        /// Returns -1 only for a null argument; a master whose id is not found makes the Guid
        /// overload throw instead.
        /// </summary>
        public int MasterQueryIndexGet(MasterQueryVM masterQueryVm)
        {
            var masterIndex = -1;
            if (masterQueryVm != null)
                masterIndex = MasterQueryIndexGet(masterQueryVm.Id);
            return masterIndex;
        }

        /// <summary>
        /// Linear search returning the first match; it never returns -1, because a missing id
        /// throws ArgumentNullException.
        /// </summary>
        public int MasterQueryIndexGet(Guid masterQueryVmId)
        {
            var masterIndex = -1;
            for (var i = 0; i < MasterQueryVms.Count; i++)
                if (MasterQueryVms[i].Id.Equals(masterQueryVmId))
                {
                    masterIndex = i;
                    break;
                }

            if(masterIndex.Equals(-1))
                throw new ArgumentNullException(nameof(masterQueryVmId), "Invalid MasterQueryId");

            return masterIndex;
        }

        /// <summary>
        /// An index of -1 means look it up from the field's MasterQueryVmId; any other index wins,
        /// and the field's id is rewritten to that master's. Example: index 1 with an id naming
        /// master 0 puts the field in master 1 and sets its id to master 1's.
        /// </summary>
        public void OnAddOutputField(IOutputField output, int masterQueryIndex = 0)
        {
            FieldVM field = output as FieldVM;

            output.MasterQueryIndex = masterQueryIndex.Equals(-1) ? MasterQueryIndexGet(output.MasterQueryVmId) : masterQueryIndex;
            output.MasterQueryVmId = MasterQueryVms[output.MasterQueryIndex].Id;

            MasterQueryVms[output.MasterQueryIndex].OutputFields.Add(output);

            //add to report right away
            if (Presentation is NewReport report)
            {
                // The new column goes at the end of the report, gets the summary's Sum
                // defaults when numeric, and then the report's column group totals are rebuilt to
                // include it.
                Report.OutputColumns.Add(output);

                if (Type == QueryPresentationType.ReportSummary && output.IsNumeric)
                {
                    if (field?.DataProperties.Aggregation == Aggregation.None)
                        field.DataProperties.Aggregation = Aggregation.Sum;

                    if (output.StyleProperties.TotalAggregation == Aggregation.None)
                        output.StyleProperties.TotalAggregation = Aggregation.Sum;
                }

                Report.RebuildColumnGroupTotals();
            }
        }

        /// <summary>
        /// For a FieldVM this also removes it from its server query, strips it from every relation
        /// and rewrites calculated formulas; every kind of output field is then removed from its
        /// master and from the report's columns and groups.
        /// </summary>
        public void RemoveOutputField(IOutputField outputField)
        {
            if (outputField is FieldVM field)
            {
                field.DataSource.ServerQueryVm.RemoveField(field);

                //check validity
                var queriesWithRelations =
                    ServerQueryVms.Where(query => query.Relation != null);

                foreach (ServerQueryVM query in queriesWithRelations)
                    query.Relation.RemoveFieldUsage(field);

                EvaluateRelationStates();

                //update other calculated fields
                var calcs = OutputFields.OfType<CalculatedField>().Where(c => c.Fields.Contains(outputField))
                    .ToArray();

                foreach (CalculatedField calcField in calcs)
                {
                    // The copy keeps the pre-removal positions, which is what the column numbers
                    // in the existing formula refer to.
                    var oldList = calcField.Fields.ToList();

                    //remove this field as index below assumes field still exists at the position in the list
                    calcField.Fields.Remove(outputField);

                    // Each column reference is renumbered to the referenced field's new position.
                    // Example: fields A, B, C with B removed turn a reference to 2 (C) into one
                    // formatted with index 1, while a reference to 1 (B) becomes the literal
                    // "[B]".
                    calcField.Formula = Regex.Replace(calcField.Formula, FormulaConstants.COLUMN_REGEX_PATTERN,
                        m =>
                        {
                            var i = int.Parse(m.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value);

                            var col = oldList[i];

                            var index = calcField.Fields.IndexOf(col);

                            return index >= 0 ? string.Format(FormulaConstants.COLUMN_FORMAT, index) : $"[{col.Name}]";
                        });
                }
            }

            MasterQueryVms[MasterQueryIndexGet(outputField.MasterQueryVmId)].OutputFields.Remove(outputField);

            //remove from report right away
            if (Presentation is NewReport report)
            {
                Report.OutputColumns.Remove(outputField);

                //remove from user grouping as well
                var groupsToRemove =
                    Report.Groups.Where(g => ReferenceEquals(g.Column, outputField)).ToList();

                foreach (NewReportGroup group in groupsToRemove)
                    Report.Groups.Remove(group);

                Report.RebuildColumnGroupTotals();
            }
        }

        /// <summary>
        /// A field is in use if any non-null relation uses it and missing a link if any invalid
        /// relation uses it; only fields reachable through OutputFields are updated.
        /// </summary>
        public void EvaluateRelationStates()
        {
            var relations = ServerQueryVms.Select(query => query.Relation).Where(relation => relation!=null).ToList();
            var invalidRelations = relations.Where(relation => !relation.IsValidRelation).ToList();

            //set and notify fields
            foreach (FieldVM field in OutputFields.OfType<FieldVM>())
            {
                field.IsInUse = relations.Any(relation => relation.IsUsingField(field));
                field.IsMissingLink = invalidRelations.Any(relation => relation.IsUsingField(field));
            }

            RaisePropertyChanged(() => AreLinksValid);
        }

        #endregion

        #region Events

        /// <summary>
        /// True when there are no server queries or when each one has no relation or a valid
        /// relation.
        /// </summary>
        public bool AreLinksValid => ServerQueryVms.All(query => query.Relation == null || query.Relation.IsValidRelation);

        #endregion

        #region Res Properties

        /// <summary>
        /// Outside formula mode this is the first master's live list, or a detached empty list when
        /// there are no masters. In formula mode it is a new merged copy, so edits to it never
        /// reach any master.
        /// </summary>
        public ObservableCollection2<IOutputField> OutputFields
        {
            get
            {
                if (!IsFormula)
                {
                    if (MasterQueryVms.Count.Equals(0))
                        return new ObservableCollection2<IOutputField>();
                    return MasterQueryVms[0].OutputFields;
                }
                
                return new ObservableCollection2<IOutputField>(
                    MasterQueryVms.SelectMany(m => m.OutputFields));
            }
        }

        /// <summary>
        /// A new collection on every read, flattened in master order; adding to or removing from it
        /// changes no master query.
        /// </summary>
        public ObservableCollection<ServerQueryVM> ServerQueryVms =>
            new ObservableCollection<ServerQueryVM>(MasterQueryVms.SelectMany(master => master.ServerQueryVms));

        /// <summary>
        /// Adding through the master collection also subscribes the new master's server queries via
        /// OnMasterQueriesChanged.
        /// </summary>
        public void MasterQueryAdd(MasterQueryVM masterQueryVm)
        {
            MasterQueryVms.Add(masterQueryVm);
        }

        public List<Dataview> ContextQueries { get; set; }
        #endregion

        #region Presentation

        /// <summary>
        /// A negative target means the last group. After the move, RebuildFields reorders each
        /// master's output fields to follow the groups first and then the columns.
        /// </summary>
        public void MoveReportGroups(int moveFrom, int moveTo)
        {
            SuspendAllEvents();

            if (moveTo < 0 && Report != null)
                moveTo = Report.Groups.Count - 1;

            if (Report != null)
            {
                Report.Groups.Move(moveFrom, moveTo);
                Report.RebuildColumnGroupTotals();
            }

            RebuildFields();

            ResumeAllEvents();
        }

        /// <summary>
        /// The column leaves the report columns and becomes a new group appended at the end.
        /// </summary>
        public void MoveReportColumnToGroup(int moveFrom)
        {
            SuspendAllEvents();

            if (Report != null)
            {
                var col = Report.OutputColumns[moveFrom];
                Report.OutputColumns.Remove(col);
                var group = new NewReportGroup {Column = col};
                Report.Groups.Add(group);

                Report.RebuildColumnGroupTotals();
            }

            RebuildFields();

            ResumeAllEvents();
        }

        /// <summary>
        /// Unlike the move, the column stays in the report columns; the later Distinct rebuild
        /// keeps only one output entry for it.
        /// </summary>
        public void CopyReportColumnToGroup(int moveFrom)
        {
            SuspendAllEvents();

            if (Report != null)
            {
                var col = Report.OutputColumns[moveFrom];
                var group = new NewReportGroup { Column = col };
                Report.Groups.Add(group);

                Report.RebuildColumnGroupTotals();
            }

            RebuildFields();

            ResumeAllEvents();
        }

        /// <summary>
        /// A negative target means the last column; column group totals are not rebuilt here, only
        /// the field order.
        /// </summary>
        public void MoveReportColumns(int moveFrom, int moveTo)
        {
            if (moveTo < 0)
                moveTo = Report.OutputColumns.Count - 1;

            SuspendAllEvents();
            Report.OutputColumns.Move(moveFrom, moveTo);
            RebuildFields();
            ResumeAllEvents();
        }

        /// <summary>
        /// The group's column is appended only when it is not already a report column, so a column
        /// earlier copied into a group is not listed twice.
        /// </summary>
        public void MoveReportGroupToColumns(int moveFrom)
        {
            SuspendAllEvents();

            if (Report != null)
            {
                var col = Report.Groups[moveFrom].Column;
                Report.Groups.RemoveAt(moveFrom);

                //include if not already in report
                if (!Report.OutputColumns.Contains(col))
                    Report.OutputColumns.Add(col);

                Report.RebuildColumnGroupTotals();
            }

            RebuildFields();

            ResumeAllEvents();
        }

        /// <summary>
        /// Resumes in the reverse of SuspendAllEvents' order: data-source fields and selections
        /// first, then master output fields, and the report columns last.
        /// </summary>
        void ResumeAllEvents()
        {
            foreach (var query in ServerQueryVms)
            {
                foreach (var ds in query.DataSources)
                    ds.Fields.ResumeEvents();

                query.SelectedFields.ResumeEvents();
            }

            OutputFieldsResumeEvents();

            if (Report != null)
                Report.OutputColumns.ResumeEvents();
        }

        /// <summary>
        /// Every report edit brackets its changes between this and ResumeAllEvents; both walk the
        /// current ServerQueryVms snapshot.
        /// </summary>
        void SuspendAllEvents()
        {
            if (Report != null)
                Report.OutputColumns.SuspendEvents();

            OutputFieldsSuspendEvents();

            //lots of sets
            foreach (var query in ServerQueryVms)
            {
                query.SelectedFields.SuspendEvents();

                foreach (var ds in query.DataSources)
                    ds.Fields.SuspendEvents();
            }
        }

        void OutputFieldsResumeEvents()
        {
            foreach (var query in MasterQueryVms)
                query.OutputFields.ResumeEvents();
        }

        void OutputFieldsSuspendEvents()
        {
            foreach (var query in MasterQueryVms)
                query.OutputFields.SuspendEvents();
        }

        /// <summary>
        /// The output fields must be rebuilt from the report first, because RebuildQueryFields
        /// derives the data-source and selected fields from OutputFields.
        /// </summary>
        void RebuildFields()
        {
            RebuildOutputFieldsFromPresentation();

            RebuildQueryFields();
        }

        /// <summary>
        /// Each data source keeps exactly the output FieldVMs that belong to it, in output order,
        /// and each server query's selection becomes its own output fields; anything no longer
        /// output is dropped from both.
        /// </summary>
        void RebuildQueryFields()
        {
            var fields = OutputFields.OfType<FieldVM>().ToArray();

            foreach (var query in ServerQueryVms)
            {
                //rebuild datasourcess
                foreach (var ds in query.DataSources)
                {
                    var dsFields = fields.Where(f => f.DataSource == ds).ToArray();
                    ds.Fields.Clear();
                    ds.Fields.AddRange(dsFields);
                }

                //rebuild the serverquery
                query.SelectedFields.Clear();
                query.SelectedFields.AddRange(fields.Where(f => f.DataSource.ServerQueryVm == query).ToArray());
            }
        }

        /// <summary>
        /// Group columns come first, then the remaining report columns, with repeats removed.
        /// Example: groups [X] and columns [Y, X] give output fields [X, Y].
        /// </summary>
        void RebuildOutputFieldsFromPresentation()
        {
            //this is only done if there is a report presentation
            if (Report != null)
            {
                OutputFieldsClear();

                var cols = Report.Groups.Select(g => g.Column).Concat(Report.OutputColumns).Distinct();

                OutputFieldsAdd(cols);
            }
        }

        public void OnRelationChanged()
        {
            EvaluateRelationStates();
        }

        /// <summary>
        /// Raises QueryChanged with empty arguments; with no subscribers nothing happens.
        /// </summary>
        public void OnConnectionChanged()
        {
            QueryChanged?.Invoke(this, new EventArgs());
        }

        public event EventHandler<EventArgs> QueryChanged;

        /// <summary>
        /// Yields the report's properties only when a report is the presentation; otherwise the
        /// sequence is empty.
        /// </summary>
        public IEnumerable<IQueryProperties> GetProperties()
        {
            if (Report != null)
                yield return Report.Properties;
        }

        /// <summary>
        /// Only the first NewReportProperties in the list is loaded, and only into an existing
        /// report's properties.
        /// </summary>
        public void LoadProperties(List<IQueryProperties> queryProperties)
        {
            var current = Report?.Properties;

            if (current != null)
            {
                var serverProps = queryProperties.OfType<NewReportProperties>().FirstOrDefault();
                current?.LoadFrom(serverProps);
            }
        }

        #endregion

        #region MyRegion

        public string Title { get; set; }
        public QueryPresentationType Type { get; set; }

        /// <summary>
        /// Balance and Table types switch OutputFields to the merged view of all masters.
        /// </summary>
        public bool IsFormula => Type == QueryPresentationType.Balance || Type == QueryPresentationType.Table;

        /// <summary>
        /// Taken from the first server query in master order; null when there are no server
        /// queries.
        /// </summary>
        public QueryProperties Properties
        {
            get
            {
                if (ServerQueryVms.Any())
                    return ServerQueryVms.First().Properties;
                return null;
            }
        }

        public NewFilterGenerationTemplate FilterGenerationTemplate
        {
            get
            {
                return ServerQueryVms.FirstOrDefault()?.FilterGenerationTemplate;
            }
            // The value is stored on the first server query only, and is dropped when there are
            // none.
            set
            {
                var serverQueryVm = ServerQueryVms.FirstOrDefault();
                if (serverQueryVm != null)
                    serverQueryVm.FilterGenerationTemplate = value;
            }
        }

        public void OnQueryFiltersChanged(ServerQueryVM serverQueryVm)
        {
        }

        #endregion
    }
}
