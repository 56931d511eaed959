/*
 * Checks a loaded query view model, a single server query or an upload query, and gathers the
 * problems found as readable messages. Each check adds one message per problem and returns the
 * list, so an empty list means it found nothing. CheckUploadQuery runs CheckServerQuery on every
 * template, and the filter reference checks ask the controller whether a referenced value exists.
 */
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.Model;
using RalsaZo.Atlas.Controls.MVM.Uploads;
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// Every method is static and keeps no state, so the checks can run in any order and be
    /// combined by concatenating their lists.
    /// </summary>
    public static class ClientQueryVMValidation
    {
        public static List<string> CheckDataIssues(ClientQueryVM queryVm, IAtlasController atlas)
        {
            var issueStringList = new List<string>();

            if (queryVm.ServerQueryVms.Count == 0)
            {
                issueStringList.Add("Must have at least 1 query");
            }

            if (!queryVm.OutputFields.Any())
            {
                issueStringList.Add("Must have at least 1 field");
            }

            // Starts at 1 because every other master query is compared with the first, the primary
            // one. With master queries of 4, 4 and 3 output columns, only "Query 3, number of
            // output columns..." is added, since queryId 2 plus 1 gives 3.
            for (var queryId = 1; queryId < queryVm.MasterQueryVms.Count; queryId++)
            {
                if (!queryVm.MasterQueryVms[0].OutputFields.Count.Equals(queryVm.MasterQueryVms[queryId].OutputFields.Count))
                {
                    var issueString = $"Query {queryId + 1}, number of output columns does not match the primary query number of output columns";
                    issueStringList.Add(issueString);
                }
                else
                {
                    // Types are compared column by column only when the column counts match, and
                    // only where the other query's column is a FieldVM. A mismatch at fieldId 1 is
                    // reported as "column 2".
                    for (var fieldId = 0; fieldId < queryVm.MasterQueryVms[0].OutputFields.Count; fieldId++)
                    {
                        if (queryVm.MasterQueryVms[queryId].OutputFields[fieldId] is FieldVM)
                        {
                            if ((((FieldVM)queryVm.MasterQueryVms[0].OutputFields[fieldId]).Type != null) ||
                                (((FieldVM)queryVm.MasterQueryVms[queryId].OutputFields[fieldId]).Type != null))
                            {
                                if (!object.Equals(((FieldVM)queryVm.MasterQueryVms[0].OutputFields[fieldId]).Type, ((FieldVM)queryVm.MasterQueryVms[queryId].OutputFields[fieldId]).Type))
                                {
                                    var issueString = $"Query {queryId + 1}, column {fieldId + 1} data type mismatch";
                                    issueStringList.Add(issueString);
                                }
                            }
                        }
                    }
                }
            }

            // Every calculated field's formula goes through FormulaValidator, whatever its
            // calculation type. The rejected formula text is put into the message.
            issueStringList.AddRange(queryVm.OutputFields.OfType<CalculatedField>().Where(calculatedField => !RalsaZo.Atlas.Controls.MVM.Common.FormulaValidator.Validate(calculatedField.Formula)).Select(
                                         calculatedField => "Calculation formula: " + calculatedField.Formula));

            // A server query can add several messages at once, for example both "no data source"
            // and "no field".
            for (var queryId = 0; queryId < queryVm.ServerQueryVms.Count; queryId++)
            {
                var serverQuery = queryVm.ServerQueryVms[queryId];
                var connectionName = serverQuery.ConnectionName;
                if (serverQuery.DataSources.Count == 0)
                {
                    issueStringList.Add("Query must have at least 1 data source");
                }
                if (string.IsNullOrEmpty(connectionName))
                {
                    issueStringList.Add("Query must have a valid connection");
                }
                if (serverQuery.SelectedFields.Count == 0)
                {
                    issueStringList.Add("Query must have at least 1 field");
                }
                // An untitled third server query is named "Query 3" in messages.
                var queryTitle = !string.IsNullOrEmpty(serverQuery.Title) ? serverQuery.Title : "Query " + (queryId + 1);

                foreach (var dataSource in serverQuery.DataSources)
                {
                    var dsName = dataSource.Name;
                    if (dataSource.IsMissing)
                    {
                        issueStringList.Add("Table '" + dsName + "' (" + queryTitle + ") is missing (" + connectionName + ")");
                    }

                    // check for missing fields
                    foreach (var field in dataSource.Fields.Where(f => f.IsMissing))
                    {
                        issueStringList.Add("Field '" + field.Name + "' (" + connectionName + "." + dsName + ") is missing");
                    }
                }
            }

            return issueStringList;
        }

        public static List<string> CheckFilterIssues(ClientQueryVM queryVm, IAtlasController atlas)
        {
            var issueStringList = new List<string>();

            var serverQueries = queryVm.ServerQueryVms;
            if (serverQueries.Count == 0)
            {
                issueStringList.Add("Must have at least 1 query");
            }

            for (var queryIndex = 0; queryIndex < serverQueries.Count; queryIndex++)
            {
                var serverQuery = serverQueries[queryIndex];
                var dataSourceDescription = serverQuery.ConnectionName;
                if (serverQuery.DataSources.Count == 0)
                {
                    issueStringList.Add("Query must have at least 1 data source");
                }
                if (string.IsNullOrEmpty(dataSourceDescription))
                {
                    issueStringList.Add("Query must have a valid connection");
                }
                var queryTitle = !string.IsNullOrEmpty(serverQuery.Title) ? serverQuery.Title : "Query " + (queryIndex + 1);
                foreach (var dataSource in serverQuery.DataSources)
                {
                    var dsName = dataSource.Name;
                    if (dataSource.IsMissing)
                    {
                        issueStringList.Add("Table '" + dsName + "' (" + queryTitle + ") is missing (" + dataSourceDescription + ")");
                    }
                    foreach (var filter in dataSource.Filters)
                    {
                        if (filter.IsMissing)
                        {
                            issueStringList.Add("Filter '" + filter.Name + "' not found in table " + dataSource.Name + " (" + dataSourceDescription + ")");
                        }

                        // Check for reference values
                        if (filter.Criteria.StartsWith("=") && atlas.State.UnresolvedFilterState == FilterCriteriaState.Error && !atlas.IsReferenceExist(filter.Criteria))
                        {
                            issueStringList.Add("Reference '" + filter.Criteria + "' not found for filter " + filter.Name + "(" + filter.DataSource.Name + ")");
                        }
                    }
                }
            }

            return issueStringList;
        }

        /// <summary>
        /// Checks one server query. Unlike CheckDataIssues, it tests for a null Connection rather
        /// than an empty connection name. It also flags every field with an empty name or type and
        /// checks the query's relation.
        /// </summary>
        public static List<string> CheckServerQuery(ServerQueryVM serverQueryVm, IAtlasController atlas)
        {
            var issueStringList = new List<string>();

            if (serverQueryVm.Connection == null)
            {
                issueStringList.Add("Data source not set");
            }

            if (serverQueryVm.DataSources.Count == 0)
            {
                issueStringList.Add("Must have at least 1 table");
            }

            if (!serverQueryVm.SelectedFields.Any())
            {
                issueStringList.Add("Must have at least 1 field");
            }

            foreach (var dataSource in serverQueryVm.DataSources)
            {
                if (dataSource.IsMissing)
                {
                    // Falls back to "(no connection)" because a null Connection has already been
                    // reported and cannot supply a name.
                    issueStringList.Add("Table '" + dataSource.Name + "' does not exist in " + (serverQueryVm.Connection != null ? serverQueryVm.Connection.Name : "(no connection)"));
                }

                // check for missing fields
                foreach (var field in dataSource.Fields.Where(f => f.IsMissing))
                {
                    issueStringList.Add("Field '" + field.Name + "' not found in table " + dataSource.Name + " (" + serverQueryVm.ConnectionName + ")");
                }

                foreach (var field in dataSource.Fields)
                {
                    if (string.IsNullOrEmpty(field.Name))
                    {
                        issueStringList.Add("Field name cannot be empty");
                    }
                    if (string.IsNullOrEmpty(field.Type))
                    {
                        issueStringList.Add("Field type cannot be empty");
                    }
                }

                // check for missing filters
                foreach (var filter in dataSource.Filters)
                {
                    if (filter.IsMissing)
                    {
                        issueStringList.Add("Filter '" + filter.Name + "' not found in table " + dataSource.Name + " (" + serverQueryVm.ConnectionName + ")");
                    }

                    // Check for reference values
                    if (filter.Criteria.StartsWith("=") && atlas.State.UnresolvedFilterState == FilterCriteriaState.Error && !atlas.IsReferenceExist(filter.Criteria))
                    {
                        issueStringList.Add("Reference '" + filter.Criteria + "' not found for filter " + filter.Name + "(" + filter.DataSource.Name + ")");
                    }
                }
            }

            // checks that if relations exists then they is valid
            if ((!serverQueryVm.IsFormula) && (serverQueryVm.Relation != null))
            {
                if (serverQueryVm.Relation.FieldJoins.Any())
                {
                    foreach (var join in serverQueryVm.Relation.FieldJoins)
                    {
                        if (join.SourceField == null)
                        {
                            issueStringList.Add("Link source field not set");
                        }

                        if (join.TargetFieldVm == null)
                        {
                            issueStringList.Add("Link target field not set");
                        }
                    }
                }
                else
                {
                    issueStringList.Add("Must have at least 1 field join");
                }
            }

            return issueStringList;
        }

        /// <summary>
        /// The result depends only on whether the host application is Excel.
        /// </summary>
        public static bool CheckCanInsert(IAtlasController atlas, string queryName, QueryPresentationType type)
        {
            bool expression = atlas.AtlasAddIn.HostApplicationType == HostAppType.Excel;
            return expression;
        }

        public static List<string> CheckUploadQuery(NewUploadQuery query, IAtlasController atlas)
        {
            var issueStringList = new List<string>();

            // A journal upload needs exactly two templates, header and lines, and any other upload
            // needs one. A journal with one template gives "Journal upload requires 2 templates
            // (Header and Lines), but 1 was found".
            if (query.UploadType == UploadQueryType.Journal)
            {
                if (query.UploadTemplates.Count != 2)
                {
                    issueStringList.Add(string.Format("Journal upload requires 2 templates (Header and Lines), but {0} was found", query.UploadTemplates.Count));
                }
            }
            else
            {
                if (query.UploadTemplates.Count != 1)
                {
                    issueStringList.Add(string.Format("Upload requires 1 template, but {0} was found", query.UploadTemplates.Count));
                }
            }

            foreach (var template in query.UploadTemplates)
            {
                // A null template still counts toward the template total above and is also
                // reported here. A non-null template gets every server query check plus one
                // message per upload field with no upload properties.
                if (template == null)
                {
                    issueStringList.Add("Template's Upload Properties not set");
                }
                else
                {
                    issueStringList.AddRange(ClientQueryVMValidation.CheckServerQuery(template.ServerQueryVm, atlas));

                    foreach (var field in template.UploadFields)
                    {
                        if (field.UploadProperties == null)
                        {
                            issueStringList.Add("Field " + field.Name + "'s Upload properties not set.");
                        }
                    }
                }
            }

            return issueStringList;
        }

        /// <summary>
        /// Applies the same relation rules as CheckServerQuery to every server query in the view
        /// model, without the other checks.
        /// </summary>
        public static List<string> CheckLinkIssues(ClientQueryVM queryVm, IAtlasController atlas)
        {
            var issueStringList = new List<string>();

            foreach (var serverQueryVm in queryVm.ServerQueryVms)
            {
                // checks that if relations exists then they is valid
                if ((!serverQueryVm.IsFormula) && (serverQueryVm.Relation != null))
                {
                    if (serverQueryVm.Relation.FieldJoins.Any())
                    {
                        foreach (var join in serverQueryVm.Relation.FieldJoins)
                        {
                            if (join.SourceField == null)
                            {
                                issueStringList.Add("Link source field not set");
                            }

                            if (join.TargetFieldVm == null)
                            {
                                issueStringList.Add("Link target field not set");
                            }
                        }
                    }
                    else
                    {
                        issueStringList.Add("Must have at least 1 field join");
                    }
                }
            }

            return issueStringList;
        }

        /// <summary>
        /// Only checks that a presentation is set.
        /// </summary>
        public static List<string> CheckStyleIssues(ClientQueryVM queryVm, IAtlasController atlas)
        {
            var issueStringList = new List<string>();

            // checks presentation
            if (queryVm.Presentation == null)
            {
                issueStringList.Add("Unknown error: Presentation is not set");
            }

            return issueStringList;
        }
    }
}
