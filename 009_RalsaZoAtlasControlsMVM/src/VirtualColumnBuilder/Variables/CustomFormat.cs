/*
 * Holds the display format string of one formula variable and exposes it for binding. Writes from
 * the view go through the Format setter to Service.SetVariableFormat. Only SetFormat changes the
 * stored value and raises change notification, while Load fills it from saved data without
 * notifying and GetData hands back a Clone of it.
 */
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables
{
    public class CustomFormat : ViewModelBase
    {
        private CustomFormatData Data { get; } = new CustomFormatData();

        public CustomFormat(Variable variable, IVirtualColumnBuilderActions service)
        {
            Variable = variable;
            this.Service = service;
        }

        public string Format
        {
            get { return Data.Format; }
            // The setter stores nothing itself; the value reaches Data only when SetFormat is
            // called.
            set { Service.SetVariableFormat(this, value); }
        }

        private IVirtualColumnBuilderActions Service { get; }

        public void SetFormat(string format)
        {
            if (!Equals(Data.Format, format))
            {
                Data.Format = format;
                RaisePropertyChanged(() => Format);
            }
        }

        public bool HasFormatting
        {
            // A format made only of whitespace counts as no formatting.
            get { return !string.IsNullOrWhiteSpace(Format); }
        }

        public Variable Variable { get; set; }

        public CustomFormatData GetData()
        {
            return Data.Clone();
        }

        public void Load(CustomFormatData data)
        {
            Data.Format = data?.Format;
        }
    }
}
