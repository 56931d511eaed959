/*
 * Adapts a GetControlValueDelegate into a ControlResolverBase: Resolve forwards each parameter to
 * the delegate given at construction and returns its result unchanged.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public class GenericControlResolver : ControlResolverBase
    {
        public GenericControlResolver(GetControlValueDelegate getControlValue)
        {
            GetControlValue = getControlValue;
        }

        private GetControlValueDelegate GetControlValue { get; }

        public override ResolveControlResult Resolve(ResolveControlParameter parameter)
        {
            return GetControlValue(parameter);
        }
    }
}
