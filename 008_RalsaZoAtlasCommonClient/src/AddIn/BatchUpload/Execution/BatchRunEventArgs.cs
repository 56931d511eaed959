/*
 * Carries one batch run notification: the event kind, the statement run it concerns when there is
 * one, and progress figures. Current, Total and Text stay 0, 0 and null until SetProgress fills
 * them.
 */
using RalsaZo.Atlas.Common.PCL.Batch.Statements;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution
{
    public class BatchRunEventArgs
    {
        public BatchRunEventArgs(BatchRunEvent eventType)
        {
            EventType = eventType;
        }

        public BatchRunEventArgs(BatchRunEvent eventType,
            StatementRun statementRun)
        {
            EventType = eventType;
            StatementRun = statementRun;
        }

        public BatchRunEvent EventType { get; }
        public StatementRun StatementRun { get; }
        public void SetProgress(int current, int total, string text)
        {
            Current = current;
            Total = total;
            Text = text;
        }

        public int Current { get; set; }
        public int Total { get; set; }

        public string Text { get; set; }
    }
}
