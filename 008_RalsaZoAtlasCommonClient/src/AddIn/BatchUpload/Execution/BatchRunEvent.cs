namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution
{
    /// <summary>
    /// Batch and statement start and end events, plus progress.
    /// </summary>
    public enum BatchRunEvent
    {
        BatchExecuting,
        StatementExecuting,
        StatementExecuted,
        BatchExecuted,
        Progress
    }
}
