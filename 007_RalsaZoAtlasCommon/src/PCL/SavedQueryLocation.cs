namespace RalsaZo.Atlas.Common.PCL
{
    /// <summary>
    /// Local is zero, so an unset location means the default AAF location.
    /// </summary>
    public enum SavedQueryLocation
    {
        // The default AAF File Location. If available this will be in the users local appdata folder and publicly available to the EE or the server in the all user data directory
        Local,

        Shared,

        // An AAF location selected by the user
        FileSystem
    }
}
