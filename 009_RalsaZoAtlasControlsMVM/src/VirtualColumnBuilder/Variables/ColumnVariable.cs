/*
 * View model for a formula variable bound to one output field. It keeps the column index, variable
 * type and text operator in a ColumnVariableData, and reports an error when the field is unset or
 * absent from the owning editor's fields. User-facing setters route through the service, while
 * SetField, SetOperator and Load change state directly.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables
{
    public class ColumnVariable : Variable
    {
        private ColumnVariableData Data { get; } = new ColumnVariableData();

        private OutputFieldNode _field;

        public ColumnVariable(FormulaTextEditor editor, OutputFieldNode field, int columnIndex, IVirtualColumnBuilderActions service) : base(editor, service)
        {
            SetField(field, columnIndex);
        }

        public ColumnVariableType VariableType
        {
            get => Data.VariableType;
            set => Data.VariableType = value;
        }

        public int ColumnIndex
        {
            get => Data.ColumnIndex;
            set => Data.ColumnIndex = value;
        }

        public TextOperator Operator
        {
            get => Data.Operator;
            set
            {
                // Without a service the change is applied locally; with one, the service is handed
                // the change instead.
                if(Service != null)
                    Service.SetOperatorValue(this, value);
                else
                    SetOperator(value);
            }
        }

        public void SetOperator(TextOperator value)
        {
            if (Data.Operator != value)
            {
                Data.Operator = value;
                RaisePropertyChanged(() => Operator);
            }
        }

        public OutputFieldNode Field
        {
            get => _field;
            // Unlike Operator there is no local fallback: the setter always calls the service, and
            // only SetField actually stores the field.
            set => Service.ChangeVariableField(this, value);
        }

        /// <summary>
        /// Creates a new command on each read; the command switches Value to Label and Label to
        /// Value.
        /// </summary>
        public RelayCommand ToggleTextOperatorCommand => new RelayCommand(() => Operator = Operator == TextOperator.Value ? TextOperator.Label : TextOperator.Value);


        public void SetField(OutputFieldNode field, int columnIndex)
        {
            ColumnIndex = columnIndex;
            // ColumnIndex is set before Field so that its change notification already sees the new
            // index. The three derived properties are raised explicitly because they depend on
            // Field.
            Set(()=>Field, ref _field, field);
            RaisePropertyChanged(()=>IsFieldExist);
            RaisePropertyChanged(()=>Error);
            RaisePropertyChanged(()=>ErrorVisibility);
        }

        public override string Error
        {
            get
            {
                // The null check comes first, so an unset field is reported as not set rather than
                // as not valid.
                if ( Field == null )
                    return "Field is not set";
                if ( !IsFieldExist )
                    return "Field '" + Field.Name + "' is not valid";
                return null;
            }
        }

        protected override VariableData InnerGetData()
        {
            return Data.Clone();
        }

        public void Load(ColumnVariableData data, OutputFieldNode field, int columnIndex)
        {
            SetField(field, columnIndex);
            // Uses SetOperator rather than the Operator setter, so loading saved data does not go
            // through the service.
            SetOperator(data.Operator);
            VariableType = data.VariableType;
        }

        private bool IsFieldExist => Editor.Fields.Contains(Field);

        public override Visibility ErrorVisibility => IsFieldExist ? Visibility.Collapsed : Visibility.Visible;
    }
}
