/*
 * Base contract exposing the Navigation that wizard callback interfaces extend.
 */
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public interface INavigation
    {
        Navigation Navigation { get; }
    }
}
