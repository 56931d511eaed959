/*
 * Holds one formula being edited: its syntax, its text with numbered placeholders, and the
 * variables those placeholders index, where a variable may own a nested editor. Assigning Text
 * only hands the value to the service; SetText is what stores it and notifies. GetAtlasFormula and
 * GetDisplayFormula both rewrite placeholders through EditorFormula.Replace, one into the stored
 * formula form and one into field labels or names. AtlasFormula and Error are computed on each
 * read, so after a state change the matching Invalidate call is what refreshes their bindings.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using GalaSoft.MvvmLight;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.EditorContext;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;

    public class FormulaTextEditor : ViewModelBase
    {
        #region Fields
        #pragma warning disable IDE1006 // Naming Styles
        #pragma warning disable SA1309 // Field names should not begin with underscore
        private bool _isFocused;
        private IList<OutputFieldNodeView> _availableFields;
        private IList<OutputFieldNode> _fields;
        #pragma warning restore IDE1006 // Naming Styles
        #pragma warning restore SA1309 // Field names should not begin with underscore
        #endregion Fields
        #region Constructors
        /// <summary>
        /// Uses SetSyntax rather than the Syntax setter, so no fields are loaded during
        /// construction. Actions is created last because it receives this editor with Id,
        /// Navigation and Service already set.
        /// </summary>
        public FormulaTextEditor(string id, FormulaTextEditorNavigation navigation, IVirtualColumnBuilderActions service)
        {
            this.Navigation = navigation;
            this.Id = id;
            this.Service = service;
            this.SetSyntax(EditorSyntax.ValueFormula);
            this.Actions = new FormulaTextEditorActions(this, service);
        }
        #endregion Constructors
        #region Properties
        public FormulaTextEditorNavigation Navigation { get; }
        private EditorControllerData Data { get; } = new EditorControllerData();
        public ObservableCollection<Variable> Variables { get; } = new ObservableCollection<Variable>();
        public string Id { get; }
        #endregion Properties
        #region Public Methods
        /// <summary>
        /// Builds a fresh snapshot on each call; Text is never null here because the getter maps
        /// null to an empty string.
        /// </summary>
        public EditorControllerData GetData()
        {
            return new EditorControllerData()
            {
                Syntax = this.Syntax,
                Text = this.Text,
                Variables = this.Variables.Select(varItem => varItem.GetData()).ToList(),
            };
        }
        #endregion Public Methods
        #region Properties
        #region Public Properties
        public EditorSyntax Syntax
        {
            get => this.Data.Syntax;
            // Reloads both field lists on every assignment, even when the syntax is unchanged and
            // no change notification is raised.
            set
            {
                this.SetSyntax(value);
                this.LoadFields();
            }
        }
        private void SetSyntax(EditorSyntax value)
        {
            if (!Equals(this.Data.Syntax, value))
            {
                this.Data.Syntax = value;
                this.RaisePropertyChanged(() => this.Syntax);
            }
        }
        public string Text
        {
            get => this.Data.Text ?? string.Empty;
            set
            {
                this.Service.ChangeEditorText(this, value);
            }
        }
        public IVirtualColumnBuilderActions Service { get; }
        /// <summary>
        /// Stores the value and raises the Text change only when it differs, unless forceRaiseEvent
        /// requests the notification regardless.
        /// </summary>
        public void SetText(string value, bool forceRaiseEvent = false)
        {
            bool changed = !Equals(this.Data.Text, value);
            this.Data.Text = value;
            if (forceRaiseEvent || changed)
            {
                this.RaisePropertyChanged(() => this.Text);
            }
        }
        public FormulaTextEditor ParentEditor { get; set; }
        public string AtlasFormula => this.GetAtlasFormula();
        public string GetAtlasFormula()
        {
            return this.GetAtlasFormula(col => col.ColumnIndex);
        }
        /// <summary>
        /// Newlines first become the two characters backslash and n. A column variable of type
        /// Column becomes [C3] for column index 3 and carries no format. A Variable type becomes
        /// @[C3] when Operator is the default value and %[C3] otherwise, followed by {format} when
        /// one is set, so a format of 0.00 gives @[C3]{0.00}. Any other variable is cast to
        /// EditorVariable, and its nested editor is rendered recursively with the same index
        /// lookup, giving %(inner){format}.
        /// </summary>
        public string GetAtlasFormula(Func<ColumnVariable, int> getColumnIndex)
        {
            return EditorFormula.Replace(this.Text.Replace(Environment.NewLine, "\\n"), match =>
            {
                int index = match.VariableIndex;
                Variable var = this.Variables[index];
                string format = string.Empty;
                if (var.Formatting.HasFormatting)
                {
                    format = "{" + var.Formatting.Format + "}";
                }

                if (var is ColumnVariable col)
                {
                    int columnIndex = getColumnIndex.Invoke(col);

                    switch (col.VariableType)
                    {
                        case ColumnVariableType.Column:
                            return $"[C{columnIndex}]";
                        case ColumnVariableType.Variable:
                            string op = col.Operator == default(TextOperator) ? "@" : "%";
                            return $"{op}[C{columnIndex}]{format}";
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                string nest = ((EditorVariable)var).NestedEditor.GetAtlasFormula(getColumnIndex);
                return $"%({nest}){format}";
            });
        }
        #endregion Public Properties
        #region Internal Properties
        public IFormulaTextEditorView View { get; set; }
        public FormulaTextEditorActions Actions { get; }
        #region Actions
        #region Internal Methods
        public void InvalidateAtlasFormula()
        {
            this.RaisePropertyChanged(() => this.AtlasFormula);
        }
        #endregion Internal Methods
        #endregion Actions
        public bool IsFocused
        {
            get => this._isFocused;
            set => this.Set(() => this.IsFocused, ref this._isFocused, value);
        }
        #endregion Internal Properties
        #endregion Properties
        #region Public Methods
        /// <summary>
        /// Returns null for an index at or past the end of Variables instead of throwing.
        /// </summary>
        public Variable GetReferenceVariable(int index)
        {
            if (index >= this.Variables.Count)
            {
                return null;
            }

            return this.Variables[index];
        }
        /// <summary>
        /// Column variables show the field Label when showName is false and the Name when it is
        /// true. Nested-editor variables, and indexes past the end of Variables, keep their
        /// placeholder text unchanged. Unlike GetAtlasFormula, newlines are left as they are.
        /// </summary>
        public string GetDisplayFormula(bool showName)
        {
            return EditorFormula.Replace(this.Text, m =>
            {
                int index = m.VariableIndex;
                if (index < this.Variables.Count)
                {
                    if (this.Variables[index] is ColumnVariable col)
                    {
                        var field = col.Field;
                        if (!showName)
                        {
                            return field.Label;
                        }

                        return field.Name;
                    }

                    return m.Text;
                }

                return m.Text;
            });
        }
        /// <summary>
        /// Yields this editor first, then walks each nested editor's own tree in Variables order,
        /// so the root always comes first.
        /// </summary>
        public IEnumerable<FormulaTextEditor> GetAllEditors()
        {
            yield return this;

            foreach (var editor in this.Variables.OfType<EditorVariable>().SelectMany(e => e.NestedEditor.GetAllEditors()))
            {
                yield return editor;
            }
        }
        #endregion Public Methods
        #region Availability & Selected fields
        #region Public Properties
        public IList<OutputFieldNodeView> AvailableFields
        {
            get => this._availableFields;
            set => this.Set(() => this.AvailableFields, ref this._availableFields, value);
        }
        public IList<OutputFieldNode> Fields
        {
            get => this._fields;
            set => this.Set(() => this.Fields, ref this._fields, value);
        }
        #endregion Public Properties
        #region Private Methods
        private void LoadFields()
        {
            var availableFields = this.GetAvailableFields().Where(this.IsFieldSelectable).ToList();
            this.AvailableFields = availableFields;
            this.Fields = this.AvailableFields.Select(f => f.Field).ToList();
        }
        /// <summary>
        /// In ValueFormula syntax only numeric fields are offered; every other syntax accepts all
        /// fields.
        /// </summary>
        private bool IsFieldSelectable(OutputFieldNodeView field)
        {
            return this.Syntax != EditorSyntax.ValueFormula || field.Field.IsNumeric;
        }
        private IList<OutputFieldNodeView> GetAvailableFields()
        {
            return this.Service.GetAvailableFields(this);
        }
        #endregion Private Methods
        #endregion Availability & Selected fields
        #region Error Handling
        /// <summary>
        /// Recomputed through AtlasFormulaOperations on every read, and HasError reads it again, so
        /// checking both evaluates the formula twice.
        /// </summary>
        public string Error => this.GetError();
        public bool HasError => !string.IsNullOrWhiteSpace(this.Error);
        public void InvalidateError()
        {
            this.RaisePropertyChanged(() => this.Error);
            this.RaisePropertyChanged(() => this.HasError);
        }
        private string GetError()
        {
            return AtlasFormulaOperations.GetEditorAtlasFormulaError(this).Error;
        }
        #endregion Error Handling
        /// <summary>
        /// Replaces the contents rather than the collection itself, so bindings to Variables stay
        /// attached; each add raises its own change notification.
        /// </summary>
        public void SetVariables(IList<Variable> variables)
        {
            this.Variables.Clear();
            foreach (var variable in variables)
            {
                this.Variables.Add(variable);
            }
        }
    }
}
