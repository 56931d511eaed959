namespace RalsaZo.Atlas.Common.PCL
{
    /// <summary>
    /// Operation a server query performs. Balance is zero, which matches its role as the default.
    /// </summary>
    public enum QueryType
    {
        // This is the default value for a server query
        Balance,

        // Indicates a report server query
        Report,

        // Should create a new server query that does an insert into that mirrors the columns of the first select query
        Insert,

        // Same as insert but delete any previous rows
        Replace,

        // New server query that does a delete from based upon the first table in the from expression
        Delete,

        // New server query that allows multiple fields to be DataFields
        Update,

        // An insert query on an existing record. If the record does not exist it will be created
        UpdateInsert,

        /// <summary>
        /// The journal kinds take the values 7 and 8.
        /// </summary>
        JournalHeader,

        JournalLine,

        ContactPerson,

        SqlStatement,

        Upload,

        Properties,

        Filtered,

        List,

        Param
    }
}
