namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.Filter
{
    public interface IEditFilterNodeCallback
    {
        void OnPick(EditFilterNode node);
        void OnLookupFilter(EditFilterNode filterNode);
        void OnBrowseFilterTable(EditFilterNode filterNode);
        bool CanBrowseFilterTable(EditFilterNode filterNode);
    }
}
