namespace RalsaZo.Atlas.Client.Shared.Registration
{
    /// <summary>
    /// Office applications the add-in registers with; a value is the index of its name in
    /// Register's AddInNames.
    /// </summary>
    public enum ApplicationNames
    {
        Excel = 0
    }
}
