using System.Collections.Generic;
using System.Globalization;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    public interface IQueryResult
    {
        IServerQuery ServerQuery { get; }

        IMasterQuery MasterQuery { get; set; }

        IUnionQuery UnionQuery { get; set; }

        /// <summary>
        /// Returns the raw object; use GetStringValue to get culture-formatted text.
        /// </summary>
        object GetValue(string fieldKey);

        /// <summary>
        /// Format defaults to empty; the given culture governs how numbers and dates become text.
        /// </summary>
        string GetStringValue(string fieldKey, CultureInfo cultureInfo, string format = "");

        bool Read();

        void Add(string fieldKey, object value);

        // Advance the reader
        void Next();

        // The index of the reader
        int Index { get; }

        // Move the reader to a particular position.
        // This doesn't really apply to a datareader because it is forward only.
        // This implementation is for an already available list of datareaders.
        void MoveTo(int index);

        // Clears the query result set
        void Clear();

        // Called after a master query is executed to create a new reader once the data has been fed.
        void InitReader();

        // Returns the number of rows in the result
        int Count();

        // Returns collection of columns
        List<string> ColumnNames { get; }

        void RemoveIndex(int index);

        /// <summary>
        /// Takes a count of rows, not an end index.
        /// </summary>
        void RemoveRange(int startIndex, int count);
    }
}
