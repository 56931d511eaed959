namespace Setup_M
{
    /// <summary>
    /// The role the product is installed in; written to the setup ini by name.
    /// </summary>
    public enum SetupType
    {
        Unknown,
        Typical,
        Client,
        Server,
        Demonstration
    }
}
