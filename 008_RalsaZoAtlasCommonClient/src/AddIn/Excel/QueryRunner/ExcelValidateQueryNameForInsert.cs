using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.QueryRunner
{
    public class ExcelValidateQueryNameForInsert
    {
        public ExcelValidateQueryNameForInsert(IExcelValidateQueryNameForInsertHost host)
        {
            Host = host;
        }

        private IExcelValidateQueryNameForInsertHost Host { get; }

        /// <summary>
        /// Settles the final query name and renames the existing caption and references when
        /// needed. The result is always written back to query.ContentControlTitle.
        /// </summary>
        public void Validate(ClientQuery query)
        {
            ClientQuery queriesAtSelection = Host.GetQueriesAtSelection();

            string queryName;
            // When no query sits at the selection, a fresh unique name is the only choice.
            if (queriesAtSelection == null)
            {
                queryName = Host.GetUniqueOutputNameForQuery(query);
            }
            else
            {
                // Set when the caption has to be renamed to the new query name.
                bool nameChanged = false;
                // Set when the query name differs from the one it was proposed with.
                bool updateChanged = false;
                
                queryName = query.ContentControlTitle;
                var captionTitle = queriesAtSelection.ContentControlTitle;

                // The selected query has no caption, so a unique name is generated instead.
                if (string.IsNullOrEmpty(captionTitle))
                {
                    var prevName = queryName;
                    queryName = Host.GetUniqueOutputNameForQuery(query);
                    updateChanged = !string.Equals(prevName, queryName);
                }
                else if (string.IsNullOrEmpty(queryName))
                { 
                    // Take over the title of the query at the selection.
                    queryName = captionTitle;
                }
                else if (!string.Equals(captionTitle, queryName))
                {
                    // The query was renamed away from the selected caption. A name that is already
                    // taken is swapped for a unique one; otherwise only its invalid characters are
                    // replaced.
                    var prevName = queryName;
                    nameChanged = true;
                    if (Host.ContentNameExists(queryName))
                    {
                        queryName = Host.GetUniqueOutputNameForQuery(query);
                        updateChanged = !string.Equals(prevName, queryName);
                    }
                    else
                    {
                        queryName = Host.ReplaceInvalidCharactersInQueryName(queryName);
                        updateChanged = !string.Equals(prevName, queryName);
                    }
                }

                // The caption is renamed before the references, using the old caption title as the
                // lookup key.
                if (nameChanged)
                {
                    // Only rename the caption if needed
                    Host.RenameControl(captionTitle, queryName);

                    Host.UpdateReferencesInClientQuery(captionTitle, queryName, query);
                }

                // Runs only when the final name differs from the name the query came in with.
                if (updateChanged)
                {
                    Host.RenameAndUpdateReference(query, queryName);
                }
            }

            // Since the callers are using ClientQuery instances for multiple
            // purposes, we must mutate the same ClientQuery instance that was
            // passed in.
            query.ContentControlTitle = queryName;
        }
    }
}
