namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField
{
    public interface IEditFieldStyleNodeCallback
    {
        void UpdateGroupingState(EditFieldStyleNode fieldStyleNode);
    }
}
