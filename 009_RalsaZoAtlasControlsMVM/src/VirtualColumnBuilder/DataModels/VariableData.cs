/*
 * Base for serializable variable state, carrying the optional format.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels
{
    using System;

    [Serializable]
    public abstract class VariableData
    {
        public CustomFormatData Formatting { get; set; }
    }
}
