/*
 * Declares two callback signatures that pass AIControlProperties, one of them with a
 * NameValueNodeClass dependency list.
 */
using RalsaZo.Atlas.Common;

namespace RalsaZo.Atlas.CommonClient.WPF
{
    public delegate void AIControlPropertiesDelegate(AIControlProperties controlProperties);

    public delegate void AIControlPropertiesSelectionDelegate(AIControlProperties controlProperties, NameValueNodeClass dependencyList);
}
