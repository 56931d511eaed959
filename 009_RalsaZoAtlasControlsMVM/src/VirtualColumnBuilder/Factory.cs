/*
 * Builds and wires the objects behind the column and formula builder dialog, choosing at creation
 * between a virtual-column flavour and a cell-formula flavour. The private constructor creates
 * every operations object eagerly through lazy, cached accessors. It hands them all to one
 * VirtualColumnBuilderActions instance, which later factory calls pass on as the service to
 * editors, variables and field views. Each operations object is created once per factory and
 * shared, so all consumers see the same instances. The builder controller is likewise created on
 * first request and then reused, while editors, variables and field nodes are built fresh on every
 * call.
 */
using System;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.CommonClient.Compiler.Visitors;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.EditorContext;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FunctionEditor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder
{
    public class Factory : IFactory
    {
        private readonly IVirtualColumnBuilderActions _service;
        private VirtualColumnBuilderController _virtualColumnBuilder;
        private IVirtualColumnOperations _virtualColumnOperations;
        private IAtlasFormulaOperations _atlasFormulaOperations;
        private CopyPasteOperations _copyPasteOperations;
        private IDataOperations _dataOperations;
        private IFormulaTextEditorOperations _formulaEditorOps;
        private readonly ApplicationState _applicationState;
        private IVariableOperations _variableOperations;

        /// <summary>
        /// Virtual-column mode: includeManagedColumn is stored and later passed to
        /// EditorModeViewModel.VirtualColumnValues when the builder controller is created.
        /// </summary>
        public static Factory CreateVirtualColumnFactory(ShowDialogDelegate showDialogAction, ApplicationState state, bool includeManagedColumn, ShowErrorMessageDelegate showErrorMessage)
        {
            return new Factory(false, includeManagedColumn, showDialogAction, state, showErrorMessage);
        }

        /// <summary>
        /// Cell-formula mode always passes false for includeManagedColumn, which only the
        /// virtual-column builder reads, and its builder offers just the Text, Value and Link
        /// modes.
        /// </summary>
        public static Factory CreateCellFormulaFactory(ShowDialogDelegate showDialogAction, ApplicationState state, ShowErrorMessageDelegate showErrorMessage)
        {
            return new Factory(true, false, showDialogAction, state, showErrorMessage);
        }

        private Factory(bool cellFormulaBuilder, bool includeManagedColumn, ShowDialogDelegate showDialogAction, ApplicationState applicationState, ShowErrorMessageDelegate showErrorMessage)
        {
            _applicationState = applicationState;
            CellFormulaBuilder = cellFormulaBuilder;
            IncludeManagedColumn = includeManagedColumn;
            ShowDialogAction = showDialogAction;
            ShowErrorMessage = showErrorMessage;
            // Argument evaluation order fixes creation order: text editor operations first, then
            // copy-paste (which also creates the data operations), then variable, virtual-column
            // and formula operations. _service is assigned only after all of them exist, so
            // Service() returns null while any of these constructors run.
            _service = new VirtualColumnBuilderActions(this, FormulaTextEditorOperations(), CopyPasteOperations(), VariableOperations(), VirtualColumnOperations(), AtlasFormulaOperations());
        }

        public bool CellFormulaBuilder { get; }

        public bool IncludeManagedColumn { get; }

        public ShowDialogDelegate ShowDialogAction { get; }

        public ShowErrorMessageDelegate ShowErrorMessage { get; }

        /// <summary>
        /// The null-coalescing assignment caches the first instance, and every later call returns
        /// it, including calls made from the other Create methods.
        /// </summary>
        private IVirtualColumnOperations VirtualColumnOperations()
        {
            return _virtualColumnOperations ?? (_virtualColumnOperations = CreateVirtualColumnOperations());
        }

        private IVirtualColumnOperations CreateVirtualColumnOperations()
        {
            return new VirtualColumnOperations(this, FormulaTextEditorOperations(), VariableOperations(), AtlasFormulaOperations());
        }

        private IAtlasFormulaOperations AtlasFormulaOperations()
        {
            return _atlasFormulaOperations ?? (_atlasFormulaOperations = CreateAtlasFormulaOperations());
        }

        private IAtlasFormulaOperations CreateAtlasFormulaOperations()
        {
            return new AtlasFormulaOperations(this, FormulaTextEditorOperations(), VariableOperations());
        }

        public CopyPasteOperations CopyPasteOperations()
        {
            return _copyPasteOperations ?? (_copyPasteOperations = CreateCopyPasteOperations());
        }

        /// <summary>
        /// Depends on DataOperations and FormulaTextEditorOperations, so reaching this first also
        /// creates those two.
        /// </summary>
        private CopyPasteOperations CreateCopyPasteOperations()
        {
            return new CopyPasteOperations(DataOperations(), FormulaTextEditorOperations());
        }

        public IDataOperations DataOperations()
        {
            return _dataOperations ?? (_dataOperations = CreateDataOperations());
        }

        private IDataOperations CreateDataOperations()
        {
            return new DataOperations(this);
        }

        public IFormulaTextEditorOperations FormulaTextEditorOperations()
        {
            return _formulaEditorOps ?? (_formulaEditorOps = CreateFormulaTextEditorOperations());
        }

        private FormulaTextEditorOperations CreateFormulaTextEditorOperations()
        {
            return new FormulaTextEditorOperations(this);
        }

        /// <summary>
        /// Built once per factory, with CellFormulaBuilder choosing between the Text/Value/Link
        /// formula builder and the virtual-column builder. Later calls return the same controller.
        /// </summary>
        public VirtualColumnBuilderController GetVirtualColumnBuilder()
        {
            if (_virtualColumnBuilder != null)
                return _virtualColumnBuilder;
            if (CellFormulaBuilder)
                _virtualColumnBuilder = CreateFormulaBuilder();
            else
                _virtualColumnBuilder = CreateVirtualColumnBuilder(IncludeManagedColumn);
            return _virtualColumnBuilder;
        }

        public IVirtualColumnBuilderActions Service()
        {
            return _service;
        }

        public FormulaTextEditorNavigation CreateEditorNavigation(IFormulaTextEditorNavigationHost builder)
        {
            return new FormulaTextEditorNavigation(builder,this);
        }

        /// <summary>
        /// Per-factory counter used only to give editors distinct names; because of the
        /// post-increment, the first editor is named Editor0, the next Editor1, and so on.
        /// </summary>
        int editorInstanceCounter { get; set; }

        /// <summary>
        /// Each call yields a new editor sharing this factory's service; ParentEditor and Syntax
        /// are set by the object initializer, so they are not yet assigned while the constructor
        /// runs.
        /// </summary>
        public FormulaTextEditor CreateEditor(FormulaTextEditorNavigation navigation, 
            FormulaTextEditor parentEditor, 
            EditorSyntax editorSyntax)
        {
            return new FormulaTextEditor(
                ($"Editor{editorInstanceCounter++}"),
                navigation,
                Service())
            {
                ParentEditor = parentEditor, Syntax= editorSyntax
            };
        }

        public FormulaEditor CreateTextFormulaEditor(VirtualColumnBuilderController builder)
        {
            return new FormulaEditor(builder, this);
        }

        /// <summary>
        /// Running-balance and percentage modes reuse the same NumericFieldEditor type; only the
        /// caption passed in differs.
        /// </summary>
        public NumericFieldEditor RunningBalanceEditor(VirtualColumnBuilderController builder)
        {
            return new NumericFieldEditor("Running balance based on",builder);
        }

        public NumericFieldEditor PercentageEditor(VirtualColumnBuilderController builder)
        {
            return new NumericFieldEditor("Percentage based on", builder);
        }

        /// <summary>
        /// The lambda lets the function editor build one FunctionViewModel per function, each with
        /// its own callback; insertCallback is passed through unchanged.
        /// </summary>
        public FunctionEditorViewModel FunctionEditor(Action<string> insertCallback)
        {
            return new FunctionEditorViewModel(
                (function, callback) => new FunctionViewModel(function, callback),
                insertCallback);
        }

        /// <summary>
        /// Invoke throws NullReferenceException when the factory was created with a null dialog
        /// delegate, as the designer sample does.
        /// </summary>
        public void ShowDialog(ShowDialogParameter parameter)
        {
            ShowDialogAction.Invoke(parameter);
        }

        public OutputFieldNodeView CreateOutputFieldNodeView(VirtualColumnBuilderController builder, OutputFieldNode field)
        {
            return new OutputFieldNodeView(builder, field, Service());
        }

        public OutputFieldNode CreateOutputFieldNode(string name, string label, bool isNumeric)
        {
            return  new OutputFieldNode(name, label, isNumeric, ApplicationState());
        }

        public ColumnVariable CreateColumnVariable(FormulaTextEditor editor, OutputFieldNode field, int columnIndex)
        {
            return new ColumnVariable(editor, field, columnIndex, Service());
        }

        public ApplicationState ApplicationState()
        {
            return _applicationState;
        }

        public EditorVariable CreateEditorVariable(FormulaTextEditor editor, FormulaTextEditor nestedEditor)
        {
            return new EditorVariable(editor, nestedEditor, Service(), ApplicationState());
        }

        private VirtualColumnBuilderController CreateVirtualColumnBuilder(string title,
            System.Collections.Generic.IList<EditorModeViewModel> modes)
        {
            return new VirtualColumnBuilderController(title, this, Service(), modes, ShowErrorMessage);
        }

        /// <summary>
        /// The title is fixed to Virtual Column, and the mode list depends on includeManagedColumn.
        /// </summary>
        private VirtualColumnBuilderController CreateVirtualColumnBuilder(bool includeManagedColumn)
        {
            return CreateVirtualColumnBuilder("Virtual Column", EditorModeViewModel.VirtualColumnValues(includeManagedColumn));
        }

        /// <summary>
        /// Public and uncached: unlike GetVirtualColumnBuilder, every call returns a new controller
        /// titled Formula.
        /// </summary>
        public VirtualColumnBuilderController CreateFormulaBuilder()
        {
            return CreateVirtualColumnBuilder("Formula", new[] { EditorModeViewModel.Text, EditorModeViewModel.Value,
                EditorModeViewModel.Link });
        }

        public IVariableOperations VariableOperations()
        {
            return _variableOperations ?? (_variableOperations = CreateVariableOperations());
        }

        private IVariableOperations CreateVariableOperations()
        {
            return new VariableOperations(this, FormulaTextEditorOperations());
        }
    }
}
