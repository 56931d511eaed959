using RalsaZo.Atlas.Common.PCL;
using System;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    public interface IServerQuery
    {
        /// <summary>
        /// Unique id of the server query useful for F1 factor or other statistics about queries
        /// </summary>
        Guid Id { get; }

        Dictionary<AtlasQueryAttributeName, string> Attributes { get; set; }

        List<DataSource> DataSourcesList { get; set; }

        Dictionary<string, DataSource> DataSourcesDict { get; }

        /// <summary>
        /// Nullable, like IMasterQuery.RecordLimit; null means no limit is set here.
        /// </summary>
        uint? RecordLimit { get; set; }

        void AddDataSource(DataSource dataSource);

        int DataSourcesCount { get; }

        DataSource GetDataSource(string dataSourceKey);

        void ClearDataSources();

        /// <summary>
        /// Its key is the prefix that GetFullFieldKey adds to a bare field name.
        /// </summary>
        DataSource PrimaryDataSource { get; }

        /// <summary>
        /// Selects the operation; Balance is the zero value and therefore the default.
        /// </summary>
        QueryType QueryType { get; set; }

        bool HasAggregation();

        void DataSourcesClear();

        void RemoveDataSources(List<string> dataSourceToRemove);

        /// <summary>
        /// Returns range fields as FieldString, which is separate from the FieldOutputField list in
        /// Fields.
        /// </summary>
        List<FieldString> GetRangeFields();

        void ClearAllOutputFields();

        void ClearAllRangeFields();

        /// <summary>
        /// The underlying connection to the data provider
        /// </summary>
        IDataConnection DataConnection { get; set; }

        /// <summary>
        /// Appends the datarouce key of the primary datasource to the fieldkey
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        string GetFullFieldKey(string field);

        /// <summary>
        /// Field list
        /// </summary>
        List<FieldOutputField> Fields { get; }

        // Gets a field with the given fieldKey
        FieldOutputField GetField(string fieldKey);

        // Renames the datasource in all the fields and attributes
        void RenameDataSource(string oldName, string newName);
    }
}
