/*
 * Wraps one calculation output field so it can be listed, selected and given a formula column
 * code. Selecting through IsNumericSelected updates the flag and then notifies the callback.
 * SetIsSelected updates the flag without the callback, so the callback can change other nodes
 * without starting a loop.
 */
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using GalaSoft.MvvmLight;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.CalculationField
{
    public class OutputFieldNode : ViewModelBase
    {
        private IOutputFieldNodeCallback Callback { get; set; }
        public IOutputField Info { get; set; }
        public FieldVM FieldVm { get; set; }

        public OutputFieldNode(IOutputField info, IOutputFieldNodeCallback callback)
        {
            this.Info = info;
            this.Callback = callback;
            // FieldVm is null when the output field is not a FieldVM, and IsNumeric is then false.
            FieldVm = info as FieldVM;
        }

        public bool IsNumeric
        {
            get
            {
                return FieldVm != null && FieldVm.IsNumeric;
            }
        }

        public string Label
        {
            get
            {
                return Info.DisplayLabel;
            }
        }

        public string Code { get; set; }

        private bool _isNumericSelected;
        public bool IsNumericSelected
        {
            get
            {
                return _isNumericSelected;
            }
            set
            {
                SetIsSelected(value);
                Callback.OnSelectionChanged(this);
            }
        }

        public bool IsVisible { get; set; }

        public void SetIsSelected(bool value)
        {
            Set(() => IsNumericSelected, ref _isNumericSelected, value);
        }

        /// <summary>
        /// Codes follow list position, starting at index 0, so they must be reassigned whenever the
        /// list is reordered or filtered.
        /// </summary>
        public static void InitializeCodes(List<OutputFieldNode> fields)
        {
            for (var i = 0; i < fields.Count; i++)
            {
                fields[i].Code = string.Format(FormulaConstants.COLUMN_FORMAT, i);
            }
        }
    }
}
