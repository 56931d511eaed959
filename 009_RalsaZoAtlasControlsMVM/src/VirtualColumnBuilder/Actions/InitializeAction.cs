/*
 * Marker message with no data; its type alone is the request.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Actions
{
    public class InitializeAction : AppActionBase
    {
    }
}
