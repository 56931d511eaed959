/*
 * Exposes the shared XML namespace constant under a second name.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public static class XmlNamespaces
    {
        public const string JetUploader10 = Constants.XML_NAMESPACE;
    }
}
