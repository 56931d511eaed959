/*
 * Callback signature that resolves a control by name into a result.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public delegate ResolveControlResult ResolveControlDelegate(string controlName);
}
