/*
 * Supplies designer preview data for the builder dialog: each property returns a view model preset
 * into a particular state. Everything hangs off one factory, created with a sample
 * ApplicationState, a null dialog delegate and a no-op error handler, and off one lazily created
 * builder controller. TextFormula, LinkFormula and the mode-switching properties all load into or
 * switch that same controller, so whichever property is read last decides its state.
 */
using System.Linq;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FunctionEditor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder
{
    public class Sample 
    {
        VirtualColumnBuilderController _builder;
        readonly FunctionEditorViewModel _functionEditor = new FunctionEditorViewModel(
            (f, callback) => new FunctionViewModel(f, callback),
            _ => { });

        /// <summary>
        /// Returns a new Sample on every read, so each binding gets its own factory and builder.
        /// </summary>
        public static Sample Instance => new Sample();

        public IVirtualColumnBuilderActions Service => Factory.Service();

        public VirtualColumnBuilderController TextFormula
        {
            get
            {
                var builder = FormulaBuilder;
                // Reloads the sample formula on every read, replacing whatever LinkFormula or a
                // mode switch left in the shared builder.
                Service.LoadAtlasFormula(builder,"'@[C0] = %[C1]{#} = %([C5]+[C6]) :: %(sum([C6]*[C5])){dd/mm/yyyy} Done'");
                return builder;

            }
        }

        public Sample WithColumnName
        {
            get
            {
                // Sets the flag on the shared builder and returns this Sample, so further preset
                // properties can be read from it.
                FormulaBuilder.IsShowColumnLabelEditor = true;
                return this;
            }
        }

        public VirtualColumnBuilderController LinkFormula
        {
            get
            {
                var builder = FormulaBuilder;
                Service.LoadAtlasFormula(builder, "'@[C0] = %[C1]{#} %%%http://%([C5]+[C6]) :: %(sum([C6]*[C5])){dd/mm/yyyy} Done'");
                return builder;

            }
        }

        public VirtualColumnBuilderController FormulaBuilder
        {
            get
            {
                if (_builder != null) 
                    return _builder;
                // Built directly rather than through GetVirtualColumnBuilder, with the
                // managed-column flag set and an error handler that ignores messages. Sample
                // fields are loaded right after, so every preset sees them.
                _builder = new VirtualColumnBuilderController("Add Virtual Column", Factory, Service,
                    EditorModeViewModel.VirtualColumnValues(true), (_, __) => { });
                Service.LoadFields(_builder, OutputFieldNode.GetSamples(Factory.ApplicationState()));
                return _builder;
            }
        }

        public FormulaTextEditor FormulaTextEditor => FormulaEditor.EditorNavigation.Editor;

        public FormulaEditor FormulaEditor => (FormulaEditor)TextFormula.Editor;

        public URLFormulaEditor URLFormulaEditor => (URLFormulaEditor)LinkFormula.Editor;

        /// <summary>
        /// These casts depend on the variable order produced by the text formula: indices 0, 1 and
        /// 3 must hold the cast types, otherwise the read throws.
        /// </summary>
        public ColumnVariable TextFormulaLabelVariable => (ColumnVariable)FormulaTextEditor.Variables[0];

        public ColumnVariable TextFormulaValueVariable => (ColumnVariable)FormulaTextEditor.Variables[1];

        public EditorVariable TextFormulaEditorVariable => (EditorVariable)FormulaTextEditor.Variables[3];

        public ColumnVariable ValueFormulaColumn => (ColumnVariable)TextFormulaEditorVariable.NestedEditor.Variables[0];

        public CustomFormat CustomFormat => TextFormulaEditorVariable.Formatting;

        public NumericFieldEditor RunningBalanceEditor
        {
            get
            {
                var builder = FormulaBuilder;
                // Switches the shared builder's mode so that its Editor becomes the
                // NumericFieldEditor this cast expects.
                Factory.Service().ChangeBuilderMode(builder, EditorMode.Balance);
                return (NumericFieldEditor)builder.Editor;
            }
        }

        public NumericFieldEditor PercentageEditor
        {
            get
            {
                var builder = FormulaBuilder;
                Factory.Service().ChangeBuilderMode(builder, EditorMode.Percentage);
                return (NumericFieldEditor)builder.Editor;
            }
        }

        public FunctionEditorViewModel FunctionEditor
        {
            get
            {
                // FirstOrDefault leaves SelectedFunction null when the function list is empty;
                // this property and WithoutSelectedFunction both mutate the same instance.
                _functionEditor.SelectedFunction = _functionEditor.Functions.FirstOrDefault();
                return _functionEditor;
            }
        } 

        public FunctionEditorViewModel WithoutSelectedFunction
        {
            get
            {
                _functionEditor.SelectedFunction = null;
                return _functionEditor;
            }
        }

        /// <summary>
        /// A field initializer, so it is created once per Sample and fixed to virtual-column mode
        /// with the managed-column flag set to true.
        /// </summary>
        public IFactory Factory = RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Factory.CreateVirtualColumnFactory(null, ApplicationState.CreateSample(), true, (_, __) =>  { });
    }
}
