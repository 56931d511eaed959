/*
 * Compares two query definitions one step at a time and stops at the first difference it finds,
 * adding a readable message for it to Errors. IsSameClientQuery goes from the client query to its
 * union query, then to master queries, server queries, relations, data sources, filters and output
 * fields. Lists are paired by position, so the same items in a different order count as different.
 * Each check returns Different(...), which logs the message and returns false, and nested failures
 * can log both a detailed message and a general wrapper message. IsSameIndex is a separate public
 * entry point, and three flag properties control how filter values are compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.Properties;

namespace RalsaZo.Atlas.Common.Query{
    public class UnionQueryComparer{
	    /// <summary>
	    /// Messages are appended in the order the failures are found. No method here clears the
	    /// list, so reusing one instance for several comparisons mixes their messages unless the
	    /// caller assigns a new list through the setter.
	    /// </summary>
	    public List<string> Errors{ get; set; } = new List<string>();

        /// <summary>
        /// Builds the field name followed by its non-default settings in a fixed order:
        /// aggregation, sort order, "Invert", then rounding. For example, a field with a
        /// non-default aggregation A and rounding R gives "Name(A | R)", and a field with all
        /// defaults gives just "Name".
        /// </summary>
        internal static string DescribeOutputField(FieldOutputField field){
            var result = new List<string>();
            if(field.Aggregation != Aggregation.None){
                result.Add(field.Aggregation.ToString());
            }
            if(field.SortOrder != SortOrder.None){
                result.Add(field.SortOrder.ToString());
            }
            if(field.Invert){
                result.Add("Invert");
            }
            if(field.DataRounding != DataRoundingType.None){
                result.Add(field.DataRounding.ToString());
            }
            var extra = result.Any() ? "(" + String.Join(" | ", result) + ")" : string.Empty;
            return field.Name + extra;
        }

        /// <summary>
        /// Always returns false, so callers can write "return Different(...)" or "check ||
        /// Different(...)". In the second form the message is logged only when the check fails.
        /// </summary>
        private bool Different(string error){
            Errors.Add(error);
            return false;
        }

        /// <summary>
        /// Produces "message: 'left' vs 'right'". A null value prints as nothing, which gives ''.
        /// </summary>
        private bool Different(string message, object leftValue, object rightValue){
            return Different($"{message}: '{leftValue}' vs '{rightValue}'");
        }

        /// <summary>
        /// If both queries are null the result is true. If only one is null the result is false and
        /// nothing is added to Errors.
        /// </summary>
        public bool IsSameClientQuery(ClientQuery left, ClientQuery right){
            if(left == null && right != null) return false;
            if(left != null && right == null) return false;
            if(left == null) return true;
            // The hook always returns true, so titles are always compared, and a null title counts
            // as equal to an empty one.
            if(IsCompareQueryContentControlTitles(left, right)){
                if(!(left.ContentControlTitle ?? string.Empty).Equals(right.ContentControlTitle ?? string.Empty)){
                    return Different("Query names are different", left.ContentControlTitle, right.ContentControlTitle);
                }
            }

            // IsSameUnionQuery has already logged its own messages, so nothing more is added here.
            if(!IsSameUnionQuery(
                left.UnionQuery,
                right.UnionQuery)){
                return false;
            }

            if(left.ContextQueries.Count != right.ContextQueries.Count){
                return Different("Different number of context queries", left.ContextQueries.Count, right.ContextQueries.Count);
            }

            // Context queries are compared only by the Project.Name of each one, in order. For
            // example, [A, B] against [B, A] fails with "Different context queries: 'A, B' vs 'B,
            // A'".
            var leftQueries = left.ContextQueries.Select((aa) => aa.Project.Name).ToList();
            var rightQueries = right.ContextQueries.Select((bb) => bb.Project.Name).ToList();
            return leftQueries.SequenceEqual(rightQueries) ||
                   Different("Different context queries", String.Join(", ", leftQueries), String.Join(", ", rightQueries));
        }

        private bool IsCompareQueryContentControlTitles(ClientQuery left, ClientQuery right){
            return true;
        }

        /// <summary>
        /// Checks connection, then label, then language, and logs the first one that differs.
        /// </summary>
        private bool IsSameLabelClientQuery(LabelPresentation left, LabelPresentation right){
            if(!left.Connection.Equals(right.Connection)){
                return Different("Label connections are different", left.Connection, right.Connection);
            }

            if(!left.Label.Equals(right.Label)){
                return Different("Label codes are different", left.Label, right.Label);
            }

            return left.Language.Equals(right.Language) ||
                   Different("Label languages are different", left.Language, right.Language);
        }

        /// <summary>
        /// Checks name, runtime type, visibility, label (null counts as empty), and lookup return
        /// location, in that order. It then hands off to IsSameColumn, using the column name as the
        /// prefix for its messages.
        /// </summary>
        private bool IsSameReportColumns(ReportColumn left, ReportColumn right){
            if(!left.Name.Equals(right.Name)){
                return Different("Report column names", left.Name, right.Name);
            }

            if(left.Column.GetType() != right.Column.GetType()){
                return Different($"Report column '{left.Name}' type", left.Column.GetType().Name, right.Column.GetType().Name);
            }

            if(left.IsVisible != right.IsVisible){
                return Different($"Report column '{left.Name}' visibility", left.IsVisible, right.IsVisible);
            }

            if(!(left.Label ?? "").Equals(right.Label ?? "")){
                return Different($"Report column '{left.Name}' label", left.Label, right.Label);
            }

            if(!left.LookupReturnLocation.Equals(right.LookupReturnLocation)){
                return Different($"Lookup Column return location", left.LookupReturnLocation, right.LookupReturnLocation);
            }

            return IsSameColumn(left.Name, left.Column, right.Column);
        }

        public bool IsSameUnionQuery(IUnionQuery left, IUnionQuery right){
            // Exactly one null side is a logged difference. When both are null, the block is
            // skipped and the result is true.
            if((left == null) != (right == null)) return Different("One of the union query is null");
            if(left != null){
                if(left.MasterQueries.Count != right.MasterQueries.Count){
                    return Different("Master query counts different", left.MasterQueries.Count, right.MasterQueries.Count);
                }

                for(var i = 0; i < left.MasterQueries.Count; i++){
                    IMasterQuery lq = left.MasterQueries[i];
                    IMasterQuery rq = right.MasterQueries[i];
                    // When a master query differs, its own detail message is logged first, then
                    // this general one, so Errors gets at least two entries.
                    if(!IsSameMasterQueries(lq, rq)){
                        return Different("Different master queries");
                    }
                }

                // Union columns are checked only after every master query has matched.
                if(!IsSameUnionQueryColumns(left.Columns, right.Columns)){
                    return Different("Different union query columns");
                }
            }

            return true;
        }

        private bool IsSameUnionQueryColumns(List<Column> left, List<Column> right){
            if(!left.Count.Equals(right.Count)){
                return Different("Union column counts different", left.Count, right.Count);
            }

            // i is the 1-based position used in messages, while j is the list index. For example,
            // a mismatch at j = 2 gives the prefix "Union column 3".
            var i = 1;
            for(var j = 0; j < left.Count; j++, i++){
                Column lq = left[j];
                Column rq = right[j];
                if(!IsSameColumn($"Union column {i}", lq, rq)) return false;
            }

            return true;
        }

        private bool IsSameColumn(string source, Column left, Column right){
            // Types must match exactly by GetType, so a subclass and its base class count as
            // different. Once the types match, only the property specific to that type is
            // compared. Any Column type other than the four below passes once its type matches.
            if(left.GetType() != right.GetType()) return Different(source + " Different column types", left.GetType().Name, right.GetType().Name);
            if(left is FieldColumn lfc && right is FieldColumn rfc){
                if(!lfc.FieldKey.Equals(rfc.FieldKey)){
                    return Different(source + " Different columns", lfc.FieldKey, rfc.FieldKey);
                }
            } else if(left is FormatColumn lf && right is FormatColumn rf){
                if(!lf.Formula.Equals(rf.Formula)){
                    return Different(source + " Different formula columns", lf.Formula, rf.Formula);
                }
            } else if(left is PercentageColumn pl && right is PercentageColumn pr){
                // Percentage and running-balance columns compare the name of their ValueColumn. A
                // missing value column counts as the empty name.
                if(!(pl.ValueColumn?.Name ?? "").Equals(pr.ValueColumn?.Name ?? "")){
                    return Different($"Percentage's value column for '{left.Name}' ", pl.ValueColumn?.Name, pr.ValueColumn?.Name);
                }
            } else if(left is RunningBalanceColumn rcl && right is RunningBalanceColumn rcr){
                if(!(rcl.ValueColumn?.Name ?? "").Equals(rcr.ValueColumn?.Name ?? "")){
                    return Different($"Percentage's value column for '{left.Name}' ", rcl.ValueColumn?.Name, rcr.ValueColumn?.Name);
                }
            }

            return true;
        }

        private bool IsSameMasterQueries(IMasterQuery left, IMasterQuery right){
            // The order is: record limit, server query count, each server query, master column
            // count, then relations.
            if(!(left.RecordLimit == right.RecordLimit)){
                return Different("Master query record limits are different", left.RecordLimit, right.RecordLimit);
            }

            if(!left.ServerQueries.Count.Equals(right.ServerQueries.Count)){
                return Different($"Server queries counts different", left.ServerQueries.Count, right.ServerQueries.Count);
            }

            for(var i = 0; i < left.ServerQueries.Count; i++){
                IServerQuery lsq = left.ServerQueries[i];
                IServerQuery rsq = right.ServerQueries[i];
                if(!IsSameServerQueries(lsq, rsq)) return false;
            }

            // Only the number of master query columns is compared here.
            if(left.Columns.Count != right.Columns.Count){
                return Different("Different master query column count", left.Columns.Count, right.Columns.Count);
            }
            
            return IsSameRelations(left, right);
        }

        private bool IsSameRelations(IMasterQuery left, IMasterQuery right){
            // Relations are paired by position. For each pair the checks are join mode, parent
            // index, secondary index, then the Key of each primary-key field and each foreign-key
            // field, in order.
            if(!left.ServerQueryRelations.Count.Equals(right.ServerQueryRelations.Count)){
                return Different($"Different server relation count", left.ServerQueryRelations.Count, right.ServerQueryRelations.Count);
            }

            for(var i = 0; i < left.ServerQueryRelations.Count; i++){
                ServerQueryRelation lr = left.ServerQueryRelations[i];
                ServerQueryRelation rr = right.ServerQueryRelations[i];
                var lpk = lr.PrimaryKeyRelation;
                var rpk = rr.PrimaryKeyRelation;
                var lfk = lr.ForeignKeyRelation;
                var rfk = rr.ForeignKeyRelation;

                if(!lr.JoinMode.Equals(rr.JoinMode)){
                    return Different($"Mashup relation join mode is different");
                }

                if(!lr.PrimaryServerQueryIndex.Equals(rr.PrimaryServerQueryIndex)){
                    return Different($"Mashup relation parent query is different", lr.PrimaryServerQueryIndex, rr.PrimaryServerQueryIndex);
                }

                if(!lr.SecondaryServerQueryIndex.Equals(rr.SecondaryServerQueryIndex)){
                    return Different($"Mashup relation secondary query is different", lr.SecondaryServerQueryIndex, rr.SecondaryServerQueryIndex);
                }

                // The field counts are checked before the loops that index into rpk and rfk.
                if(lpk.Count != rpk.Count){
                    return Different($"Mashup relation different number of primary fields", lpk.Count, rpk.Count);
                }

                for(var j = 0; j < lpk.Count; j++){
                    Field lri = lpk[j];
                    Field rri = rpk[j];
                    if(!lri.Key.Equals(rri.Key)){
                        return Different($"Mashup relation primary fields are different", lri.Key, rri.Key);
                    }
                }

                if(lfk.Count != rfk.Count){
                    return Different($"Mashup relation different number of foreign fields", lfk.Count, rfk.Count);
                }

                for(var j = 0; j < lfk.Count; j++){
                    Field lri = lfk[j];
                    Field rri = rfk[j];
                    if(!lri.Key.Equals(rri.Key)){
                        return Different($"Mashup relation foreign fields are different", lri.Key, rri.Key);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// If both index lists exist, the counts must match and every left index must be found on
        /// the right by name; FirstOrDefault takes the first index with that name. Fields are then
        /// compared position by position. For example, I1(a, b) against I1(b, a) fails at position
        /// 0. If both lists are null the result is true.
        /// </summary>
        public bool IsSameIndex(UnionQuery leftQuery, UnionQuery rightQuery){
            if(leftQuery.IndexList != null && rightQuery.IndexList != null){
                if(leftQuery.IndexList.Count != rightQuery.IndexList.Count){
                    return Different("Number of indexes are different", leftQuery.IndexList.Count, rightQuery.IndexList.Count);
                }

                foreach(var queryIndex in leftQuery.IndexList){
                    var rightQueryIndex = rightQuery.IndexList.FirstOrDefault(qi => qi.IndexName.Equals(queryIndex.IndexName));
                    if(rightQueryIndex != null){
                        if(rightQueryIndex.IndexFieldList.Count != queryIndex.IndexFieldList.Count){
                            return Different("Number of field on Index: " + queryIndex.IndexName + " is different.", queryIndex.IndexFieldList.Count, rightQueryIndex.IndexFieldList.Count);
                        }

                        for(var i = 0; i < queryIndex.IndexFieldList.Count; i++){
                            if(!queryIndex.IndexFieldList[i].Equals(rightQueryIndex.IndexFieldList[i])){
                                return Different($"Index Field of Ïndex: {queryIndex.IndexName} is different on {i} position", queryIndex.IndexFieldList[i], rightQueryIndex.IndexFieldList[i]);
                            }
                        }
                    } else{
                        return Different("Index: " + queryIndex.IndexName + " does not exist.");
                    }
                }
            } else{
                if(leftQuery.IndexList == null && rightQuery.IndexList != null)
                    return Different("LeftQuery IndexList is null");
                if(rightQuery.IndexList == null && leftQuery.IndexList != null)
                    return Different("RightQuery IndexList is null");
            }

            return true;
        }

        private bool IsSameServerQueries(IServerQuery left, IServerQuery right){
            // When the left query has a refers-to, the right one must have an equal refers-to;
            // this branch returns false without adding a message. Otherwise only the connection
            // names are compared, even if the right query has a refers-to.
            if(!new Func<bool>(() => {
                if(left.HasRefersTo()){
                    return right.HasRefersTo() && left.GetRefersTo().Equals(right.GetRefersTo());
                } else{
                    var lt = left.DataConnection.Name;
                    var rt = right.DataConnection.Name;
                    return lt.Equals(rt) || Different("Different connections", lt, rt);
                }
            })()){
                return false;
            }

            // If exactly one side has a primary data source, that is logged. If neither has one,
            // the result is true and the data source list is not compared.
            if((left.PrimaryDataSource != null) != (right.PrimaryDataSource != null)){
                return Different("One of the data source is null", left.PrimaryDataSource?.Name, right.PrimaryDataSource?.Name);
            }

            if(left.PrimaryDataSource == null || right.PrimaryDataSource == null) return true;

            if(!left.PrimaryDataSource.Name.Equals(right.PrimaryDataSource.Name)){
                return Different("Different tables", left.PrimaryDataSource.Name, right.PrimaryDataSource.Name);
            }

            // A difference in DataSourcesList count returns false without a message. Otherwise the
            // pairs are matched by position, and All stops at the first pair that differs.
            return left.DataSourcesList.Count.Equals(right.DataSourcesList.Count) &&
                   left.DataSourcesList.Zip(right.DataSourcesList, (dsLeft, dsRight) => new {dsLeft, dsRight}).All(pair => IsSameDataSources(pair.dsLeft, pair.dsRight));
        }

        /// <summary>
        /// When set and IsIgnoreFilterValues is not set, the filter reference is compared first,
        /// then the criteria text.
        /// </summary>
        public bool IsCompareFilterValues{ get; set; }
        /// <summary>
        /// Takes precedence over IsCompareFilterValues and accepts any filter values, as long as
        /// the filter keys match.
        /// </summary>
        public bool IsIgnoreFilterValues{ get; set; }
        public bool IsCompareCacheOptions{ get; set; }

        /// <summary>
        /// Because &amp;&amp; short-circuits, output fields are compared only if the key and the
        /// filters match.
        /// </summary>
        private bool IsSameDataSources(DataSource left, DataSource right){
            if(!left.Key.Equals(right.Key)){
                return Different("Different data source keys", left.Key, right.Key);
            }

            return IsSameFilters(left, right) && IsSameOutputFields(left, right);
        }

        private bool IsSameFilters(DataSource left, DataSource right){
            if(!left.RangeFields.Count.Equals(right.RangeFields.Count)){
                // A count mismatch lists each side's filter names, for example "2 (A, B)", to show
                // which filters are extra.
                return Different("Different filter count", $"{left.RangeFields.Count} ({string.Join(", ", left.RangeFields.Select(item => item.Value.Name))})", $"{right.RangeFields.Count} ({string.Join(", ", right.RangeFields.Select(item => item.Value.Name))})");
            }

            // Cast<FieldString> throws InvalidCastException if a range value is not a FieldString.
            // Pairs follow the order in which each collection's Values enumerate.
            return left.RangeFields.Values.Cast<FieldString>().Zip(right.RangeFields.Values.Cast<FieldString>(), (a, b) => new {a, b}).All(pair => {
                var filter1 = pair.a;
                var filter2 = pair.b;
                // This check is deferred so that it runs only after the filter keys below have
                // matched.
                Func<bool> sameFilterValues = () => {
                    if(IsIgnoreFilterValues) return true;
                    if(IsCompareFilterValues){
                        // A missing reference becomes an empty string, so two filters with no
                        // reference match at this step.
                        var ref1 = filter1.HasRefersTo() ? filter1.GetRefersTo() : "";
                        var ref2 = filter2.HasRefersTo() ? filter2.GetRefersTo() : "";
                        if(!ref1.Equals(ref2)){
                            return Different("Different filter references (" + filter1.Name + ")", ref1, ref2);
                        }

                        var crit1 = filter1.GetCriteria();
                        var crit2 = filter2.GetCriteria();
                        // The criteria are compared with invariant culture, ignoring case.
                        return crit1.Equals(crit2, StringComparison.InvariantCultureIgnoreCase) || Different("Different filter values (" + filter1.Name + ")", crit1, crit2);
                    } else{
                        // Each side uses its reference if it has one, otherwise its Value as text,
                        // with null treated as empty. A reference on one side can therefore equal
                        // a plain value on the other, for example "X" against "x".
                        var val2 = filter2.HasRefersTo() ? filter2.GetRefersTo() : (filter2.Value ?? string.Empty).ToString();
                        var val1 = filter1.HasRefersTo() ? filter1.GetRefersTo() : (filter1.Value ?? string.Empty).ToString();
                        return val1.Equals(val2, StringComparison.InvariantCultureIgnoreCase) || Different("Different filter criteria", val1, val2);
                    }
                };

                if(!filter1.Key.Equals(filter2.Key)){
                    return Different("Different filters", filter1.Key, filter2.Key);
                }

                return sameFilterValues();
            });
        }

        private bool IsSameOutputFields(DataSource left, DataSource right){
            if(!left.OutputFields.Count.Equals(right.OutputFields.Count)){
                return Different($"Different output fields count: ({left.Name})", left.OutputFields.Count, right.OutputFields.Count);
            }

            // Pairs follow the enumeration order of OutputFields.Values. Because && binds tighter
            // than ||, Different runs only when any of key, aggregation, sort order, rounding or
            // invert differs, and DescribeOutputField shows both sides.
            return left.OutputFields.Values.Zip(right.OutputFields.Values, (a, b) => new {a, b}).All(pair => {
                return pair.a.Key.Equals(pair.b.Key) && pair.a.Aggregation.Equals(pair.b.Aggregation) && pair.a.SortOrder.Equals(pair.b.SortOrder) && pair.a.DataRounding.Equals(pair.b.DataRounding) && pair.a.Invert.Equals(pair.b.Invert) || Different("Different output fields", DescribeOutputField(pair.a), DescribeOutputField(pair.b));
            });
        }
    }
}
