/*
 * Delegate type for callbacks that receive a single enabled-or-disabled flag.
 */
namespace RalsaZo.Atlas.CommonClient
{
    public delegate void AIStateIsButtonsEnabled(bool isEnabled);
}
