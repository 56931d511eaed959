/*
 * Serializable state of a nested-editor variable; Clone is shallow, so the copy shares the same
 * Editor snapshot.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels
{
    using System;

    [Serializable]
    public class EditorVariableData : VariableData
    {
        public EditorControllerData Editor { get; set; }
        public EditorVariableData Clone()
        {
            return (EditorVariableData)this.MemberwiseClone();
        }
    }
}
