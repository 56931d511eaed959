using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common
{
    public static class AtlasPackagingHelper
    {
        /// <summary>
        /// Data contract namespace of the configuration and e-mail files.
        /// </summary>
        public const string Namespace = Constants.XML_NAMESPACE;
    }
}
