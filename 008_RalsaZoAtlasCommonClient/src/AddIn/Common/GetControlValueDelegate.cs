/*
 * Callback signatures for resolving a control from parameters and parsing reference text.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public delegate ResolveControlResult GetControlValueDelegate(ResolveControlParameter parameter);

    public delegate AtlasReference ParseReferenceDelegate(string refersTo);
}
