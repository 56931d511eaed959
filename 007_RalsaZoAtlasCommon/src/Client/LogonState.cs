/*
 * Two-valued logon status: a client is either logged out or logged in.
 */
namespace RalsaZo.Atlas.Common.Client
{
    public enum LogonState { LoggedOut, LoggedIn }
}
