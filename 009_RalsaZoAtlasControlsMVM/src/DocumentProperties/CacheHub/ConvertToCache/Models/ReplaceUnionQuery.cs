/*
 * Holds a target client query, the union query that should take the place of its current one, and
 * a map from existing columns to new columns. Replace makes the change in one step by assigning
 * the stored union query to the target's UnionQuery property.
 */
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using UnionQuery = RalsaZo.Atlas.Common.PCL.Query.UnionQuery;
using FieldColumn = RalsaZo.Atlas.Common.PCL.Query.FieldColumn;
using Column = RalsaZo.Atlas.Common.PCL.Query.Column;
namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.CacheHub.ConvertToCache.Models
{
    /// <summary>
    ///     Replaces existing UnionQuery
    /// </summary>
    public class ReplaceUnionQuery
    {
        #region Public Constructors

        public ReplaceUnionQuery(ClientQuery targetQuery, UnionQuery unionQuery, Dictionary<Column, Column> columnLookup)
        {
            TargetQuery = targetQuery;

            // Union Query
            UnionQuery = unionQuery;

            // Existing Column to new Column
            OldToNewColumnLookup = columnLookup;
        }

        #endregion Public Constructors

        #region Private Properties

        private ClientQuery TargetQuery { get; }

        private UnionQuery UnionQuery { get; }

        private Dictionary<Column, Column> OldToNewColumnLookup { get; }

        #endregion Private Properties

        #region Private Methods

        /// <summary>
        /// Reads the map with the dictionary indexer, so a column missing from the map throws
        /// KeyNotFoundException rather than returning false. When it returns, the result is always
        /// true. Keys are matched using the Column type's own equality.
        /// </summary>
        private bool LookupColumn(Column column, out Column newColumn)
        {
            newColumn = OldToNewColumnLookup[column];
            return true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Commit negotiated union
        /// </summary>
        public void Replace()
        {
            TargetQuery.UnionQuery = UnionQuery;
        }

        #endregion
    }
}
