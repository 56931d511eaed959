/*
 * Exposes the Atlas controller and a title string to its caller.
 */
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards
{
    public interface INewOptionsCallback
    {
        IAtlasController Atlas { get; }
        string Title { get; }
    }
}
