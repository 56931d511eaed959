/*
 * Compares two client query view models member by member, going from the query into its server
 * queries, connections, data sources, fields, filters, joins, report presentation, style and
 * upload settings, and stopping at the first difference. Each typed comparison adds the other-side
 * object to a shared Processed list before it compares anything. An object reached again by
 * another path is then accepted without recursing again. Every level that returns false appends
 * its type name to FalseCalls as the result unwinds. Both lists live on the instance and are never
 * cleared, so a later call on the same instance is shaped by what earlier calls visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    public class QueryViewModelComparer
    {
        /// <summary>
        /// Holds every other-side object already visited, null entries included. IsProcessed looks
        /// objects up with List.Contains, so matching goes through each object's Equals.
        /// </summary>
        private List<object> Processed { get; set; } = new List<object>();

        /// <summary>
        /// Public entry point. Two nulls are equal. The order of the checks decides which
        /// difference is reported: if both Type and OutputFields differ, only the Type check runs,
        /// and FalseCalls gets a single ClientQueryVM entry.
        /// </summary>
        public bool AreEqual(ClientQueryVM source, ClientQueryVM other)
        {
            // Only the other side is checked, so once a given other instance has been visited, any
            // later comparison against it returns true whatever source is.
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            // Marking comes before the null checks, so a null other is also added. IsProcessed
            // ignores null, so that entry never short-circuits anything.
            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!Equals(source.Type, other.Type))
                return FALSE(other);

            // The lambda binds to the ServerQueryVM overload through the element type, and
            // elements are compared pairwise in list order.
            if (!CompareCollection(source.ServerQueryVms, other.ServerQueryVms,
                    (a, b) => AreEqual(a, b)))
                return FALSE(other);

            if (!CompareCollection(source.OutputFields, other.OutputFields,
                    (a, b) => AreEqualOutputField(a, b)))
                return FALSE(other);

            if (!AreEqualContextQueries(source.ContextQueries, other.ContextQueries))
                return FALSE(other);

            if (!AreEqualPresentation(source.Presentation, other.Presentation))
                return FALSE(other);

            // This resolves to the QueryProperties overload.
            if (!AreEqual(source.Properties, other.Properties))
                return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Called once per element pair from the client query's ServerQueryVms, in list order. A
        /// false result here adds ServerQueryVM to FalseCalls before ClientQueryVM is added by the
        /// caller.
        /// </summary>
        private bool AreEqual(ServerQueryVM sourceServerQueryVm, ServerQueryVM otherServerQueryVm)
        {
            if (IsProcessed(otherServerQueryVm))
                return PROCESSED_TRUE(otherServerQueryVm);

            MarkProcessed(otherServerQueryVm);

            if (!AreNullEqual(sourceServerQueryVm, otherServerQueryVm))
                return FALSE(otherServerQueryVm);

            if (sourceServerQueryVm == null)
                return TRUE(otherServerQueryVm);

            if (!Equals(sourceServerQueryVm.Type, otherServerQueryVm.Type))
                return FALSE(otherServerQueryVm);

            if (!AreEqual(sourceServerQueryVm.Connection, otherServerQueryVm.Connection))
                return FALSE(otherServerQueryVm);

            if (!Equals(sourceServerQueryVm.Title, otherServerQueryVm.Title))
                return FALSE(otherServerQueryVm);

            if (!CompareCollection(sourceServerQueryVm.DataSources, otherServerQueryVm.DataSources,
                    (a, b) => AreEqual(a, b)))
                return FALSE(otherServerQueryVm);

            if (!AreEqual(sourceServerQueryVm.Relation, otherServerQueryVm.Relation))
                return FALSE(otherServerQueryVm);

            if (!Equals(sourceServerQueryVm.Title, otherServerQueryVm.Title))
                return FALSE(otherServerQueryVm);

            if (!Equals(sourceServerQueryVm.Title, otherServerQueryVm.Title))
                return FALSE(otherServerQueryVm);

            if (!AreEqual(sourceServerQueryVm.Properties, otherServerQueryVm.Properties))
                return FALSE(otherServerQueryVm);

            return TRUE(otherServerQueryVm);
        }

        /// <summary>
        /// A connection matches on platform, cache flag and name only.
        /// </summary>
        private bool AreEqual(NewDataConnection source, NewDataConnection other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!Equals(source.DataPlatform, other.DataPlatform))
                return FALSE(other);

            if (!Equals(source.IsCacheConnection, other.IsCacheConnection))
                return FALSE(other);

            if (!Equals(source.Name, other.Name))
                return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Recurses through ChildDataSources depth first. A field mismatch in a nested source
        /// appends FieldVM, then NewDataSource for the child and again for the parent, then
        /// ServerQueryVM and ClientQueryVM, in that order.
        /// </summary>
        private bool AreEqual(NewDataSource source, NewDataSource other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!Equals(source.Name, other.Name))
                return FALSE(other);

            if (!Equals(source.Label, other.Label))
                return FALSE(other);

            if (!Equals(source.SystemLabel, other.SystemLabel))
                return FALSE(other);

            if (!Equals(source.DisplayLabel, other.DisplayLabel))
                return FALSE(other);

            if (!Equals(source.ParentFieldName, other.ParentFieldName))
                return FALSE(other);

            if (!Equals(source.RelatedFieldName, other.RelatedFieldName))
                return FALSE(other);

            if (!Equals(source.JoinMode, other.JoinMode))
                return FALSE(other);

            if (!Equals(source.FetchMode, other.FetchMode))
                return FALSE(other);

            if (!Equals(source.RefersTo, other.RefersTo))
                return FALSE(other);

            if (!CompareCollection(source.Fields, other.Fields,
                    (a, b) => AreEqualField(a, b)))
                return FALSE(other);

            if (!CompareCollection(source.Filters, other.Filters,
                    (a, b) => AreEqualFilter(a, b)))
                return FALSE(other);

            if (!CompareCollection(source.ChildDataSources, other.ChildDataSources,
                    (a, b) => AreEqual(a, b)))
                return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Has no Processed check of its own and dispatches on the runtime type of source, leaving
        /// the revisit check to the typed comparison it calls.
        /// </summary>
        private bool AreEqualOutputField(IOutputField source, IOutputField other)
        {
            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            // If other is not a FieldVM, the cast gives null. AreEqualField then fails its null
            // check and appends a null name to FalseCalls instead of a type name.
            if(source is FieldVM)
                return AreEqualField((FieldVM) source, other as FieldVM);
            
            if(source is CalculatedField)
                return AreEqualCalculatedField((CalculatedField) source, other as CalculatedField);

            // Output fields of any other type count as equal once both are non-null.
            return TRUE(other);
        }

        /// <summary>
        /// Matches calculated columns on type, name, custom label, style settings and context
        /// queries.
        /// </summary>
        private bool AreEqualCalculatedField(CalculatedField source, CalculatedField other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!Equals(source.Type, other.Type))
                return FALSE(other);

            if (!Equals(source.Name, other.Name))
                return FALSE(other);

            if (!Equals(source.CustomLabel, other.CustomLabel))
                return FALSE(other);

            // A CalculatedField built by its constructor always starts with non-null
            // StyleProperties, so this check only fails if one side's was replaced with null.
            if(!AreNullEqual(source.StyleProperties, other.StyleProperties))
                return FALSE(other);
            
            if (!AreEqual(source.StyleProperties, other.StyleProperties))
                return FALSE(other);


            if (!AreEqualContextQueries(source.ContextQueries, other.ContextQueries))
                return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Compares names and labels, then three nested property groups. Each group must be null on
        /// both sides or non-null on both before its contents are compared.
        /// </summary>
        private bool AreEqualField(FieldVM source, FieldVM other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);
            if (!Equals(source.Name, other.Name))
                return FALSE(other);
            if (!Equals(source.SystemLabel, other.SystemLabel))
                return FALSE(other);
            if (!Equals(source.CustomLabel, other.CustomLabel))
                return FALSE(other);

            if (!AreNullEqual(source.DataProperties, other.DataProperties))
                return FALSE(other);
            if (!AreEqualDataFieldProperties(source.DataProperties, other.DataProperties))
                return FALSE(other);
            
            
            if ( !AreNullEqual(source.StyleProperties, other.StyleProperties))
                return FALSE(other);
            if (!AreEqual(source.StyleProperties, other.StyleProperties))
                return FALSE(other);

            if (!AreNullEqual(source.UploadProperties, other.UploadProperties))
                return FALSE(other);
            // Upload settings can lead back into AreEqualField through their parent and child
            // fields, so a field can be reached again while it is already being compared.
            if (!AreEqual(source.UploadProperties, other.UploadProperties))
                return FALSE(other);

            if (!AreEqualContextQueries(source.ContextQueries, other.ContextQueries))
                return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Compares sort order, aggregation, date rounding and inversion.
        /// </summary>
        private bool AreEqualDataFieldProperties(DataFieldProperties source, DataFieldProperties other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!Equals(source.SortOrder, other.SortOrder))
                return FALSE(other);

            if (!Equals(source.Aggregation, other.Aggregation))
                return FALSE(other);

            if (!Equals(source.DateRounding, other.DateRounding))
                return FALSE(other);

            if (!Equals(source.IsInvert, other.IsInvert))
                return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Matches filters on name, label, type, criteria and pass-through flag.
        /// </summary>
        private bool AreEqualFilter(NewFilter source, NewFilter other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!Equals(source.Name, other.Name))
                return FALSE(other);

            if (!Equals(source.Label, other.Label))
                return FALSE(other);

            if (!Equals(source.Type, other.Type))
                return FALSE(other);

            if (!Equals(source.Criteria, other.Criteria))
                return FALSE(other);

            if (!Equals(source.IsPassThrough, other.IsPassThrough))
                return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Join mode must match, then the field joins are compared pairwise in order.
        /// </summary>
        private bool AreEqual(NewRelation source, NewRelation other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!Equals(source.JoinMode, other.JoinMode))
                return FALSE(other);

            if (!CompareCollection(source.FieldJoins, other.FieldJoins,
                    (a, b) => AreEqual(a, b)))
                return FALSE(other);

            return TRUE(other);
        }

        private bool AreEqual(NewFieldJoin source, NewFieldJoin other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!AreNullEqual(source.SourceField, other.SourceField))
                return FALSE(other);

            // AreNullEqual has passed, so a non-null source.SourceField means other.SourceField is
            // non-null too. Fields with the same name but a different SourceQueryIndex count as
            // different.
            if (source.SourceField != null)
            {
                if (!Equals(source.SourceField.Name, other.SourceField.Name))
                    return FALSE(other);
                if (!Equals(source.SourceField.SourceQueryIndex, other.SourceField.SourceQueryIndex))
                    return FALSE(other);
            }
            {
                if (!AreNullEqual(source.TargetFieldVm, other.TargetFieldVm))
                    return FALSE(other);

                if (source.TargetFieldVm != null)
                {
                    if (!Equals(source.TargetFieldVm.Name, other.TargetFieldVm.Name))
                        return FALSE(other);
                }
            }

            return TRUE(other);
        }

        /// <summary>
        /// A group total matches when its show-total flag and its group match.
        /// </summary>
        private bool AreEqual(NewReportGroupTotal source, NewReportGroupTotal other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!Equals(source.IsShowTotal, other.IsShowTotal))
                return FALSE(other);

            if (!AreNullEqual(source.Group, other.Group))
                return FALSE(other);

            if (!AreEqual(source.Group, other.Group))
                return FALSE(other);


            return TRUE(other);
        }


        /// <summary>
        /// The group's column goes through AreEqualOutputField. If that column's style group totals
        /// lead back to this same group, the Processed check returns true instead of recursing
        /// without end.
        /// </summary>
        private bool AreEqual(NewReportGroup source, NewReportGroup other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!AreNullEqual(source.Column, other.Column))
                return FALSE(other);

            if (!AreEqualOutputField(source.Column, other.Column))
                return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Compares columns and groups in list order, then the layout flags. IsShowHeaders is read
        /// from the report itself, and the other flags from its Properties.
        /// </summary>
        private bool AreEqual(NewReport source, NewReport other2)
        {
            var other = other2;
            
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);


            if (!CompareCollection(source.OutputColumns, other.OutputColumns,
                    (a, b) => AreEqualOutputField(a, b)))
                return FALSE(other);



            if (!CompareCollection(source.Groups, other.Groups,
                    (a, b) => AreEqual(a, b)))
                return FALSE(other);

            if (!Equals(source.Properties.Layout, other.Properties.Layout))
                return FALSE(other);

            if (!Equals(source.Properties.IsInteractive, other.Properties.IsInteractive))
                return FALSE(other);

            if (!Equals(source.IsShowHeaders, other.IsShowHeaders))
                return FALSE(other);

            if (!Equals(source.Properties.IsRetainFullFormat, other.Properties.IsRetainFullFormat))
                return FALSE(other);

            if (!Equals(source.Properties.ReportInsertType, other.Properties.ReportInsertType))
                return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Compares the record-limit flag. The record limit itself is compared only inside the
        /// branch below.
        /// </summary>
        private bool AreEqual(QueryProperties source, QueryProperties other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!Equals(source.IsLimitRecord, other.IsLimitRecord))
                return FALSE(other);

            // IsLimitRecord is already known to match here, so testing the source flag decides for
            // both sides.
            if (source.IsLimitRecord)
            {
                if (!Equals(source.RecordLimit, other.RecordLimit))
                    return FALSE(other);
            }

            if (!Equals(source.IsManualRefresh, other.IsManualRefresh))
                return FALSE(other);

            if (!Equals(source.IsRefreshOnDocumentOpen, other.IsRefreshOnDocumentOpen))
                return FALSE(other);

            if (!AreEqual(source.MetaData, other.MetaData))
                return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Compares format, total aggregation, visibility, matrix total and grand total flags,
        /// lookup location, and then the group totals in order.
        /// </summary>
        private bool AreEqual(StyleFieldProperties source, StyleFieldProperties other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!Equals(source.Format, other.Format))
                return FALSE(other);

            if (!Equals(source.TotalAggregation, other.TotalAggregation))
                return FALSE(other);

            if (!Equals(source.IsVisible, other.IsVisible))
                return FALSE(other);

            if (!Equals(source.IsMatrixTotalRow, other.IsMatrixTotalRow))
                return FALSE(other);

            if (!Equals(source.IsMatrixTotalColumn, other.IsMatrixTotalColumn))
                return FALSE(other);

            if (!Equals(source.IsShowGrandTotal, other.IsShowGrandTotal))
                return FALSE(other);

            if (!Equals(source.LookupReturnLocation, other.LookupReturnLocation))
                return FALSE(other);

            // Each group total leads through its group's column back into AreEqualOutputField, so
            // comparing styles can re-enter field comparison. The Processed list keeps a field
            // reached again this way from being compared a second time.
            if (!CompareCollection(source.GroupTotals, other.GroupTotals,
                    (a, b) => AreEqual(a, b)))
                return FALSE(other);


            return TRUE(other);
        }

        /// <summary>
        /// Only NewReport presentations are compared. Any other non-null presentation type makes
        /// the result false. A NewReport source against an other of a different type fails through
        /// the null cast in the NewReport overload.
        /// </summary>
        private bool AreEqualPresentation(NewPresentationBase source, NewPresentationBase other)
        {
            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (source is NewReport)
                return AreEqual((NewReport) source, other as NewReport);

            return FALSE(other);
        }

        /// <summary>
        /// Compares the upload rules, the linked parent and child fields, the value list and the
        /// metadata.
        /// </summary>
        private bool AreEqual(UploadFieldProperties source, UploadFieldProperties other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!Equals(source.IsUnique, other.IsUnique))
                return FALSE(other);

            if (!Equals(source.IsMandatory, other.IsMandatory))
                return FALSE(other);

            if (!Equals(source.IsSkipZero, other.IsSkipZero))
                return FALSE(other);

            if (!Equals(source.NumberSequenceCondition, other.NumberSequenceCondition))
                return FALSE(other);

            if (!AreNullEqual(source.ParentFieldVm, other.ParentFieldVm))
                return FALSE(other);
            // If this parent field instance was already visited, for example as an output column,
            // AreEqualField returns true at once without checking it again.
            if (!AreEqualField(source.ParentFieldVm, other.ParentFieldVm))
                return FALSE(other);

            if (!AreNullEqual(source.ChildFieldVm, other.ChildFieldVm))
                return FALSE(other);
            if (!AreEqualField(source.ChildFieldVm, other.ChildFieldVm))
                return FALSE(other);

            if (!Equals(source.IsDisable, other.IsDisable))
                return FALSE(other);

            if (!Equals(source.ValueType, other.ValueType))
                return FALSE(other);

            if (!Equals(source.IsAutoIncrementDate, other.IsAutoIncrementDate))
                return FALSE(other);

            if (!Equals(source.DatePeriodCount, other.DatePeriodCount))
                return FALSE(other);

            if (!Equals(source.DatePeriod, other.DatePeriod))
                return FALSE(other);

            if(!AreNullEqual(source.Values, other.Values))
                return FALSE(other);
            // Items are matched by position on their Value. A null item reads as a null Value, so
            // it equals an item whose Value is null.
            if (!CompareCollection(source.Values, other.Values,
                    (x, y) => Equals(x?.Value, y?.Value)))
                return FALSE(other);
            
            if (!AreNullEqual(source.MetaData, other.MetaData))
                return FALSE(other);
            
            if (!AreEqual(source.MetaData, other.MetaData))
                return FALSE(other);

            if (!AreNullEqual(source.CalculationQuerySnippet, other.CalculationQuerySnippet))
                return FALSE(other);

            if (!Equals(source.CalculationQuerySnippet, other.CalculationQuerySnippet))
                return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Metadata matches on instructions, link and link label.
        /// </summary>
        private bool AreEqual(MetaDataViewModel source, MetaDataViewModel other)
        {
            if (IsProcessed(other))
                return PROCESSED_TRUE(other);

            MarkProcessed(other);

            if (!AreNullEqual(source, other))
                return FALSE(other);

            if (source == null)
                return TRUE(other);

            if (!Equals(source.Instructions, other.Instructions))
                return FALSE(other);

            if (!Equals(source.ExternalLink, other.ExternalLink))
                return FALSE(other);

            if (!Equals(source.ExternalLinkLabel, other.ExternalLinkLabel))
                return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Gets the type name of other at every level that returns false, innermost first, for
        /// example FieldVM, NewDataSource, ServerQueryVM, ClientQueryVM. An entry is null when
        /// other was null.
        /// </summary>
        public List<string> FalseCalls { get; set; } = new List<string>();

        private bool TRUE(object obj)
        {
            return true;
        }

        private bool FALSE(object obj)
        {
            FalseCalls.Add(obj?.GetType().Name);
            return false;
        }

        /// <summary>
        /// Returns true like TRUE. The separate name only shows at call sites that the result came
        /// from a revisit.
        /// </summary>
        private bool PROCESSED_TRUE(object obj)
        {
            return true;
        }

        private bool IsProcessed(object obj)
        {
            // A null is never reported as processed, even though MarkProcessed adds it.
            return obj != null && Processed.Contains(obj);
        }

        private void MarkProcessed(object obj)
        {
            Processed.Add(obj);
        }

        // Helper method to compare collections
        private static bool CompareCollection<T>(IList<T> a, IList<T> b, Func<T, T, bool> compare)
        {
            // Two null lists are equal. One null list, or counts that differ, makes them unequal.
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;
            if (!Equals(a.Count, b.Count))
                return false;

            // Zip pairs elements by position, and All stops at the first false, so later pairs are
            // neither compared nor marked processed. For example, [a, b] and [b, a] differ even
            // when they hold the same items.
            return a.Zip(b, (x, y) => compare.Invoke(x, y)).All(t => t);
        }

        // Null checks with specific logic
        private static bool AreNullEqual<T>(T a, T b) where T : class
        {
            // Only tests that both or neither are null. Callers still compare the contents
            // afterwards.
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;
            return true;
        }

        /// <summary>
        /// Null and an empty list count as different. This matters for CalculatedField, whose
        /// constructor leaves ContextQueries null.
        /// </summary>
        private static bool AreEqualContextQueries(List<Dataview> source, List<Dataview> target)
        {
            if (!AreNullEqual(source, target))
                return false;

            if (!CompareCollection<Dataview>(source, target, (a, b) => true))
                return false;
            return true;
        }
    }
}
