/*
 * Represents a nested expression inside a formula as one variable backed by its own
 * FormulaTextEditor. Its display text, error text and error visibility are all read live from that
 * nested editor, and its saved data wraps the nested editor's data. A command object lets the view
 * ask the service to open the nested editor for editing.
 */
using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables
{
    public class EditorVariable : Variable
    {
        public EditorVariable(FormulaTextEditor parent, FormulaTextEditor nestedEditor, IVirtualColumnBuilderActions service, ApplicationState state)
            : base(parent, service)
        {
            Actions = new EditorVariableActions(this, Service);
            NestedEditor = nestedEditor;
            State = state;
            // WPF's weak PropertyChangedEventManager listens for IsShowSystemNames on the shared
            // state, so the display text is re-read when the naming mode flips, without the state
            // holding this variable alive.
            PropertyChangedEventManager.AddHandler(state, (a, b) => {RaisePropertyChanged(() => DisplayFormula);}, "IsShowSystemNames");
        }

        public FormulaTextEditor NestedEditor { get; }

        public ApplicationState State { get; }

        public string DisplayFormula
        {
            get { return NestedEditor.GetDisplayFormula(State.IsShowSystemNames); }
        }

        public EditorVariableActions Actions { get; }

        public override Visibility ErrorVisibility
        {
            get { return NestedEditor.HasError ? Visibility.Visible : Visibility.Collapsed; }
        }

        public override string Error { get { return NestedEditor.Error; } }

        protected override VariableData InnerGetData()
        {
            var editorData = NestedEditor.GetData();
            // Formatting is not set here; the base GetData adds it after this returns.
            return new EditorVariableData() {Editor = editorData};
        }

        public class EditorVariableActions
        {
            public EditorVariableActions(EditorVariable variable, IVirtualColumnBuilderActions service)
            {
                Service = service;
                Variable = variable;
            }

            private EditorVariable Variable { get; set; }

            public RelayCommand EditExpressionCommand
            {
                get
                {
                    // A new command is built on every read of this property.
                    return new RelayCommand(
                       () => {Service.EditNestedEditor(Variable); });
                }
            }

            private IVirtualColumnBuilderActions Service { get; }
        }

    }
}
