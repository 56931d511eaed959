/*
 * Exposes a settable version, held as a string rather than a Version.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public interface IAtlasVersion
    {
        string Version { get; set; }
    }
}
