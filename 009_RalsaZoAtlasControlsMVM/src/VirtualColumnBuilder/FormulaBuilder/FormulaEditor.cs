/*
 * Provides view models for formula-based column editors: a shared base that hosts one or more root
 * text editors and reaches the builder's fields, a single-expression editor, and a label-plus-link
 * editor. Each subclass names its root editors, and the base flattens them together with their
 * nested editors so any editor can be looked up by Id. Subclasses build the final formula string
 * from their root editors, either plain or with a column-index mapping passed down to every
 * editor.
 */
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    public abstract class FormulaEditorBase : GalaSoft.MvvmLight.ViewModelBase,
        EditorContext.IFormulaTextEditorNavigationHost,
        IVirtualColumnEditor
    {
        private Editor.FormulaTextEditor _focusedEditor;

        protected FormulaEditorBase(VirtualColumnBuilderController builder)
        {
            Builder = builder;
        }

        private VirtualColumnBuilderController Builder { get; }

        public Editor.FormulaTextEditor FocusedEditor
        {
            get => _focusedEditor;
            // Clears IsFocused on the old editor before storing the new one, so two editors
            // switched through this setter are never flagged together.
            set
            {
                if (_focusedEditor != null)
                {
                    _focusedEditor.IsFocused = false;
                }
                Set(() => FocusedEditor, ref _focusedEditor, value);
                if (value != null) value.IsFocused = true;
            }
        }

        public abstract string AtlasFormula { get; }

        public System.Collections.ObjectModel.ObservableCollection<OutputFieldNodeView> AvailableFields => Builder.AvailableFields;
        /// <summary>
        /// Indexes straight into the builder's Fields list, and GetFieldIndex is the reverse lookup
        /// on the same list.
        /// </summary>
        public OutputFieldNode GetField(int columnIndex) => Builder.Fields[columnIndex];
        public int GetFieldIndex(OutputFieldNode field) => Builder.Fields.IndexOf(field);

        /// <summary>
        /// AtlasFormula is computed and has no setter, so bindings only read it again when this
        /// raises the change notification.
        /// </summary>
        public void InvalidateAtlasFormula()
        {
            RaisePropertyChanged(() => AtlasFormula);
        }

        public void OnEditorModeChanged(Editor.EditorMode oldMode, Editor.EditorMode newMode)
        {
            // do nothing
        }

        public abstract string GetAtlasFormula();
        public abstract string GetAtlasFormula(System.Func<Variables.ColumnVariable, int> getColumnIndex);
        public abstract string GetError();

        public Editor.FormulaTextEditor FindEditor(string editorId) => GetAllEditors().First(e => e.Id == editorId);

        /// <summary>
        /// Lazy: the roots and their nested editors are walked only when enumerated, so each
        /// enumeration reflects the current editor tree.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Editor.FormulaTextEditor> GetAllEditors()
        {
            var rootEditors = GetRootEditors();
            foreach (var editor in rootEditors.SelectMany(e => e.GetAllEditors()))
            {
                yield return editor;
            }
        }

        protected abstract System.Collections.Generic.IEnumerable<Editor.FormulaTextEditor> GetRootEditors();
    }

    public class FormulaEditor : FormulaEditorBase
    {
        public FormulaEditor(VirtualColumnBuilderController builder, IFactory factory) : base(builder)
        {
            EditorNavigation = factory.CreateEditorNavigation(this);
        }

        public EditorContext.FormulaTextEditorNavigation EditorNavigation { get; }

        protected override System.Collections.Generic.IEnumerable<Editor.FormulaTextEditor> GetRootEditors() =>
            new[] { EditorNavigation.Editor };

        public override string AtlasFormula => GetAtlasFormula();

        public string Title
        {
            get
            {
                // Gives the heading for the root editor's syntax; any syntax not listed throws
                // ArgumentOutOfRangeException.
                switch (EditorNavigation.Editor.Syntax)
                {
                    case EditorSyntax.InnerTextFormat:
                        return "TEXT EXPRESSION";
                    case EditorSyntax.ValueFormula:
                        return "CALCULATION";
                    case EditorSyntax.NestedValueFormula:
                        return "NESTED CALCULATION  ";
                    case EditorSyntax.RawFormula:
                        return "ATLAS FORMULA EXPRESSION";
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
        }

        public override string GetAtlasFormula()
        {
            // Only InnerTextFormat is wrapped in quotes, so inner text abc gives 'abc'. Raw and
            // value formulas pass through unchanged, and any other syntax, NestedValueFormula
            // included, yields an empty string.
            switch (EditorNavigation.Editor.Syntax)
            {
                case EditorSyntax.RawFormula:
                    return EditorNavigation.Editor.GetAtlasFormula();
                case EditorSyntax.InnerTextFormat:
                    return "'" + EditorNavigation.Editor.GetAtlasFormula() + "'";
                case EditorSyntax.ValueFormula:
                    return EditorNavigation.Editor.GetAtlasFormula();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same cases as the parameterless overload, with getColumnIndex passed on to the
        /// root editor.
        /// </summary>
        public override string GetAtlasFormula(System.Func<Variables.ColumnVariable, int> getColumnIndex)
        {
            switch (EditorNavigation.Editor.Syntax)
            {
                case EditorSyntax.RawFormula:
                    return EditorNavigation.Editor.GetAtlasFormula(getColumnIndex);
                case EditorSyntax.InnerTextFormat:
                    return "'" + EditorNavigation.Editor.GetAtlasFormula(getColumnIndex) + "'";
                case EditorSyntax.ValueFormula:
                    return EditorNavigation.Editor.GetAtlasFormula(getColumnIndex);
                default:
                    return string.Empty;
            }
        }

        public override string GetError() => EditorNavigation.Editor.Error;
    }

    public class URLFormulaEditor : FormulaEditorBase
    {
        public URLFormulaEditor(VirtualColumnBuilderController builder, IFactory factory) : base(builder)
        {
            LabelEditorNavigation = factory.CreateEditorNavigation(this);
            LinkEditorNavigation = factory.CreateEditorNavigation(this);
        }

        public EditorContext.FormulaTextEditorNavigation LabelEditorNavigation { get; }

        public EditorContext.FormulaTextEditorNavigation LinkEditorNavigation { get; }

        protected override System.Collections.Generic.IEnumerable<Editor.FormulaTextEditor> GetRootEditors() =>
            new[] { LabelEditorNavigation.Editor, LinkEditorNavigation.Editor };

        public override string AtlasFormula => GetAtlasFormula();

        public override string GetAtlasFormula()
        {
            // The label and link formulas are joined by %%% inside one pair of quotes, so label
            // LABEL and link abc give 'LABEL%%%abc'.
            return "'" + LabelEditorNavigation.Editor.GetAtlasFormula() + "%%%" + LinkEditorNavigation.Editor.GetAtlasFormula() + "'";
        }

        public override string GetAtlasFormula(System.Func<Variables.ColumnVariable, int> getColumnIndex)
        {
            return "'" + LabelEditorNavigation.Editor.GetAtlasFormula(getColumnIndex) + "%%%" + LinkEditorNavigation.Editor.GetAtlasFormula(getColumnIndex) + "'";
        }

        /// <summary>
        /// The label error takes precedence, and the link error is reported only when the label
        /// error is null.
        /// </summary>
        public override string GetError() => LabelEditorNavigation.Editor.Error ?? LinkEditorNavigation.Editor.Error;
    }
}
