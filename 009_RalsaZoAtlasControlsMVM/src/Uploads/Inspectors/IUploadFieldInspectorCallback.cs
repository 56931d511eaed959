/*
 * Marker for the host of an upload field inspector.
 */
namespace RalsaZo.Atlas.Controls.MVM.Uploads.Inspectors
{
    public interface IUploadFieldInspectorCallback
    {
    }
}
