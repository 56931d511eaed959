namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// Indicates how reference query should populate the reference values for this field.
    /// </summary>
    public enum UploadValueType
    {
        /// <summary>
        /// User should indicate the match value. Values will be populated with user input.
        /// If reference query contains multiple values for the assigned match value, multiple matches 
        /// will be entered for this field.
        /// </summary>
        Value,

        /// <summary>
        /// Default value for match values will be increment of 1. Value will be expected to be integer.
        /// User should indicate starting value.
        /// Values will be populated incrementally regardless if there are multiple matches in the reference query.
        /// </summary>
        Incremental,

        /// <summary>
        /// This field can serve as a match value or a update field.
        /// User must provide match values and upload values for each row.
        /// This means that match values will not be copied into upload values.
        /// </summary>
        MultiColumns,

        /// <summary>
        /// Same behavior as "Value", except that the actual match value depends on data populated from the parent field.
        /// </summary>
        ParentField,

        /// <summary>
        /// Same behavior as "MultiColumns", except that the actual match value depends on data populated from the child field.
        /// </summary>
        ChildField,

        /// <summary>
        /// Same behavior as "Value", except that the actual match value depends on data populated from a different reference query.
        /// </summary>
        ReferenceField
    }
}
