/*
 * An IsEditing flag shared by editable items, extended with the NewFilter or IOutputField that
 * each item edits.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Common
{
    public interface IEditField
    {
        bool IsEditing { get; set; }
    }

    public interface IEditFilter : IEditField
    {
        NewFilter Filter { get; }
    }

    public interface IEditOutputField : IEditField
    {
        IOutputField Field { get; }
    }
}
