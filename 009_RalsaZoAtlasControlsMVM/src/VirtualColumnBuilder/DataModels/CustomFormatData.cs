/*
 * Serializable format string attached to a variable; Clone makes a shallow copy.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels
{
    using System;

    [Serializable]
    public class CustomFormatData
    {
        public string Format { get; set; }
        public CustomFormatData Clone()
        {
            return (CustomFormatData)this.MemberwiseClone();
        }
    }
}
