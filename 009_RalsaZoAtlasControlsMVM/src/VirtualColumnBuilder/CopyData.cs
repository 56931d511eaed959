/*
 * Wraps one EditorControllerData in a class marked Serializable so it can go through .NET
 * serialization.
 */
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder
{
    [System.Serializable]
    public class CopyData
    {
        public EditorControllerData Data { get; set; }

        public CopyData(EditorControllerData data)
        {
            this.Data = data;
        }
    }
}
