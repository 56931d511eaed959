/*
 * Plain holder for a logon outcome's state and error text.
 */
namespace RalsaZo.Atlas.Common.Client
{
    public class LogonResult
    {
        public LogonState LogonState { get; set; }
        public string ErrorMsg { get; set; }
        public string ErrorToString { get; set; }
    }
}
