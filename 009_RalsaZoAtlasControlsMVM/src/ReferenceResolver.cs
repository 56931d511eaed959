/*
 * Adapts a callback into a ReferenceResolverBase: GetControlValues forwards each parameter to the
 * delegate given at construction and returns its result unchanged, so all resolving logic lives
 * with the caller.
 */
using RalsaZo.Atlas.CommonClient.AddIn.Common;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class ReferenceResolver : ReferenceResolverBase
    {
        public ReferenceResolver(GetControlValueDelegate getControlValuesCallback)
        {
            GetControlValuesCallback = getControlValuesCallback;
        }

        private GetControlValueDelegate GetControlValuesCallback { get; set; }

        public override ResolveControlResult GetControlValues(ResolveControlParameter parameter)
        {
            return GetControlValuesCallback(parameter);
        }
    }
}
