/*
 * Carries one notification message, an error flag that defaults to false, and an optional
 * exception set apart from the constructor.
 */
namespace RalsaZo.Atlas.CommonClient
{
    public class SystemNotificationLog
    {
        public SystemNotificationLog(string logMessage, bool isError=false)
        {
            IsError = isError;
            NotificationMessage = logMessage;
        }

        public bool IsError { get; set; }
        public string NotificationMessage { get; set; }
        public System.Exception Exception { get; set; }
    }
}
