/*
 * Base for formula variables, the items that placeholders such as [[0]] stand for in an editor's
 * text. Subclasses supply the error state and their own data, and the base adds formatting to the
 * saved data.
 */
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables
{
    public abstract class Variable : ViewModelBase
    {
        public abstract Visibility ErrorVisibility { get; }

        public abstract string Error { get; }

        protected abstract VariableData InnerGetData();

        protected Variable(FormulaTextEditor editor, IVirtualColumnBuilderActions service)
        {
            this.Editor = editor;
            // Service must be set before CreateCustomFormat runs, because the new CustomFormat
            // receives it.
            Service = service;
            Formatting = CreateCustomFormat();
        }

        public CustomFormat Formatting { get; }

        private CustomFormat CreateCustomFormat()
        {
            return new CustomFormat(this, Service) {Variable = this};
        }

        public FormulaTextEditor Editor { get; set; }

        protected IVirtualColumnBuilderActions Service { get; }

        public VariableData GetData()
        {
            VariableData data = InnerGetData();
            data.Formatting = Formatting.GetData();

            return data;
        }

        public static string AddVariable(IList<Variable> variables, Variable variable)
        {
            // The placeholder number is the list position the variable takes, so with two
            // variables already present this returns [[2]].
            int variableIndex = variables.Count;
            variables.Add(variable);

            return string.Format("[[{0}]]", variableIndex);
        }
    }
}
