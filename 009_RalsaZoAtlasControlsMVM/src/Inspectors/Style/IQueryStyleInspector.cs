/*
 * Marker for the view model shown in the style tab of the inspector.
 */
namespace RalsaZo.Atlas.Controls.MVM.Inspectors.Style
{
    public interface IQueryStyleInspector
    {
    }
}
