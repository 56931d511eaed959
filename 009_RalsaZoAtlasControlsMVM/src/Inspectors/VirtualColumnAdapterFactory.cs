/*
 * Opens the dialog for adding or editing a calculated column and copies the result back onto the
 * CalculatedField. The factory builds adapters over either a virtual-column factory or a
 * cell-formula factory. An adapter gives the builder the query's other output fields as nodes. For
 * an edit, it also puts the builder in the mode that matches the field's type. On close, if
 * DialogResult is true, it writes the label, type, formula and referenced fields back and calls
 * okCallback. Stored formulas use [Cn] indexes into the field's own Fields list, while the builder
 * counts into the full output field list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
    public class VirtualColumnAdapterFactory
    {
        private IAtlasController Atlas { get; }

        public VirtualColumnAdapterFactory(IAtlasController atlas)
        {
            this.Atlas = atlas;
        }

        /// <summary>
        /// Only the virtual-column factory is told whether managed columns are supported; the
        /// cell-formula factory gets no such flag.
        /// </summary>
        public IVirtualColumnBuilderAdapter VirtualColumn(VirtualColumnBuilder.ShowDialogDelegate showPopup)
        {
            return new VirtualColumnBuilderAdapter(Atlas, Factory.CreateVirtualColumnFactory(showPopup, Atlas.State, Atlas.State.IsManagedColumnSupported, Atlas.ShowErrorMessage));
        }
        public IVirtualColumnBuilderAdapter CellBuilder(VirtualColumnBuilder.ShowDialogDelegate showPopup)
        {
            return new VirtualColumnBuilderAdapter(Atlas, Factory.CreateCellFormulaFactory(showPopup, Atlas.State, Atlas.ShowErrorMessage));
        }
    }
    public class VirtualColumnBuilderAdapter : IVirtualColumnBuilderAdapter
    {
        private IAtlasController Atlas { get; set; }
        private Factory Factory { get; }

        public VirtualColumnBuilderAdapter(IAtlasController atlas, Factory factory)
        {
            Atlas = atlas;
            this.Factory = factory;
        }

        /// <summary>
        /// Pairs each output field with a builder node in the same order. While a formula is saved,
        /// it records which nodes it references.
        /// </summary>
        private class OutputFieldsContext
        {
            private IFactory Factory { get; set; }

            public List<IOutputField> OutputFields { get; }
            public List<OutputFieldNode> OutputFieldNodes { get; }
            /// <summary>
            /// Filled only by GetRelativeIndex, together with UsedOutputFields, so position n in
            /// one list matches position n in the other.
            /// </summary>
            public List<OutputFieldNode> UsedOutputFieldNodes { get; } = new List<OutputFieldNode>();
            public List<IOutputField> UsedOutputFields { get; } = new List<IOutputField>();

            public OutputFieldsContext(IFactory factory, IEnumerable<IOutputField> outputFields)
            {
                Factory = factory;
                // Copied to a list once so the node list, the lookup and later IndexOf calls all
                // see the same order.
                OutputFields = outputFields.ToList();
                OutputFieldLookup = new System.Collections.Generic.Dictionary<OutputFieldNode, IOutputField>();
                OutputFieldNodes = new List<OutputFieldNode>();

                foreach (var outputField in OutputFields)
                {
                    var node = CreateOutputFieldNode(outputField);
                    OutputFieldNodes.Add(node);
                    OutputFieldLookup[node] = outputField;
                }
            }

            private OutputFieldNode CreateOutputFieldNode(IOutputField outputField)
            {
                // IsNumeric is the default; for a FieldVM the numeric flag of its computed type is
                // used instead.
                var isNumeric = outputField.IsNumeric;

                var fieldVm = outputField as FieldVM;
                if (fieldVm != null)
                {
                    isNumeric = fieldVm.GetComputedType().IsNumeric();
                }

                return Factory.CreateOutputFieldNode(outputField.Name, outputField.DisplayLabel, isNumeric);
            }

            public Dictionary<OutputFieldNode, IOutputField> OutputFieldLookup { get; }

            /// <summary>
            /// Numbers nodes in order of first use. Example: a formula referencing nodes B, A, B
            /// gets 0, 1, 0, and UsedOutputFields becomes [B, A]. A node that is not a key in
            /// OutputFieldLookup makes the indexer throw KeyNotFoundException.
            /// </summary>
            public int GetRelativeIndex(ColumnVariable columnVariable)
            {
                var field = columnVariable.Field;
                var relativeIndex = UsedOutputFieldNodes.IndexOf(field);

                if (relativeIndex < 0)
                {
                    // add to relative index
                    relativeIndex = UsedOutputFieldNodes.Count;
                    UsedOutputFieldNodes.Add(field);

                    var outputField = OutputFieldLookup[field];
                    UsedOutputFields.Add(outputField);
                }
                return relativeIndex;
            }
        }

        private void BuildVirtualColumn(VirtualColumnBuilderController builder, CalculatedField field, OutputFieldsContext fieldsContext)
        {
            // Clearing first lets the chosen mode's references replace the old ones; managed and
            // rank modes leave Fields empty.
            field.Fields.Clear();

            switch (builder.Mode)
            {
                case EditorMode.Value:
                case EditorMode.Text:
                case EditorMode.Link:
                    // The editor numbers its referenced columns with GetRelativeIndex, so the
                    // formula's indexes point into UsedOutputFields. That list is then copied into
                    // Fields in the same order.
                    var formula = ((FormulaEditorBase)builder.Editor).GetAtlasFormula(fieldsContext.GetRelativeIndex);
                    field.Formula = formula;
                    field.Fields.AddRange(fieldsContext.UsedOutputFields);
                    field.Type = CalculationType.Calculation;
                    break;
                case EditorMode.Balance:
                    // Balance and percentage each reference one column: the editor's selected
                    // node, mapped back to its output field.
                    var fieldOutput = fieldsContext.OutputFieldLookup[((NumericFieldEditor)builder.Editor).SelectedColumn];
                    field.Fields.Add(fieldOutput);
                    field.Type = CalculationType.RunningBalance;
                    break;
                case EditorMode.Percentage:
                    var balanceField = fieldsContext.OutputFieldLookup[((NumericFieldEditor)builder.Editor).SelectedColumn];
                    field.Fields.Add(balanceField);
                    field.Type = CalculationType.Percentage;
                    break;
                case EditorMode.ManagedColumn:
                    field.Type = CalculationType.Managed;
                    break;
                case EditorMode.Rank:
                    field.Type = CalculationType.Ranking;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Does the reverse of BuildVirtualColumn. Balance and percentage find the stored field's
        /// position in fields and pick the builder node at that position. This relies on
        /// builder.Fields holding the nodes in the order of fields.
        /// </summary>
        private void LoadVirtualColumn(VirtualColumnBuilderController builder, System.Collections.Generic.IList<IOutputField> fields, CalculatedField calculatedField)
        {
            switch (calculatedField.Type)
            {
                case CalculationType.Calculation:
                    LoadAtlasFormula(builder, GetAbsoluteFormula(calculatedField.Formula, calculatedField.Fields, fields));
                    break;
                case CalculationType.Managed:
                    ChangeBuilderMode(builder, EditorMode.ManagedColumn);
                    break;
                case CalculationType.RunningBalance:
                    Service.LoadNumericColumn(builder, EditorMode.Balance, builder.Fields[fields.IndexOf(calculatedField.Fields[0])]);
                    break;
                case CalculationType.Percentage:
                    Service.LoadNumericColumn(builder, EditorMode.Percentage, builder.Fields[fields.IndexOf(calculatedField.Fields[0])]);
                    break;
                case CalculationType.Ranking:
                    ChangeBuilderMode(builder, EditorMode.Rank);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Rewrites each [Cn] token from an index into relativeFields to an index into
        /// absoluteOutputFields. Example: with relativeFields [B, A] and absoluteOutputFields [A,
        /// X, B], "[C0]+[C1]" becomes "[C2]+[C0]". A field missing from absoluteOutputFields gives
        /// [C-1], since IndexOf returns -1. An n past the end of relativeFields throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetAbsoluteFormula(string relativeFormula, System.Collections.Generic.List<IOutputField> relativeFields, System.Collections.Generic.IList<IOutputField> absoluteOutputFields)
        {
            var evaluator = new MatchEvaluator(m =>
            {
                var relIndex = int.Parse(m.Groups["relIndex"].Value);
                var absIndex = absoluteOutputFields.IndexOf(relativeFields[relIndex]);
                return $"[C{absIndex}]";
            });
            return Regex.Replace(relativeFormula, @"\[C(?<relIndex>\d+)\]", evaluator);
        }

        private void ChangeBuilderMode(VirtualColumnBuilderController builder, EditorMode mode)
        {
            Service.ChangeBuilderMode(builder, mode);
        }

        private void LoadAtlasFormula(VirtualColumnBuilderController builder, string atlasFormula)
        {
            Service.LoadAtlasFormula(builder, atlasFormula);
        }

        private IVirtualColumnBuilderActions Service => Factory.Service();

        /// <summary>
        /// Uses only the master query at the field's MasterQueryIndex. The field itself is left
        /// out, so it is not offered as one of its own inputs.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<IOutputField> GetOutputFieldsExcept(ClientQueryVM queryVm, CalculatedField calculatedField)
        {
            return queryVm.MasterQueryVms[calculatedField.MasterQueryIndex].OutputFields.Where(outputField => outputField != calculatedField);
        }

        /// <summary>
        /// The steps run in order: initialize the builder, load the field nodes, set the allowed
        /// modes, and only then load the field. Loading a balance or percentage picks from the
        /// nodes already loaded. Nothing is written to the field until the dialog closes.
        /// </summary>
        public void EditVirtualColumn(ClientQueryVM clientQueryVm, CalculatedField field, ShowDialogParameter showDialogParameter, Action<CalculatedField> okCallback)
        {
            var builder = Factory.GetVirtualColumnBuilder();
            builder.Title = "Edit Virtual Column";
            // The label editor is shown only when adding a column; here the existing CustomLabel
            // is just passed through ColumnLabel.
            builder.IsShowColumnLabelEditor = false;
            builder.ColumnLabel = field.CustomLabel;

            var service = Factory.Service();
            service.Initialize(builder);

            var fieldsContext = new OutputFieldsContext(Factory, GetOutputFieldsExcept(clientQueryVm, field));
            service.LoadFields(builder, fieldsContext.OutputFieldNodes);

            var isManagedColumnSupported = Atlas.State.IsManagedColumnSupported;
            service.SetBuilderVirtualColumnModes(builder, isManagedColumnSupported);
            LoadVirtualColumn(builder, fieldsContext.OutputFields, field);
            // Only the first server query's connection is used to resolve the display label; it is
            // null when there are no server queries.
            var connectionName = clientQueryVm.ServerQueryVms.Select(q => q.ConnectionName).FirstOrDefault();

            showDialogParameter.SetViewModel(builder).SetTitle("Edit Virtual Column").CloseOnEscape(false);
            showDialogParameter.CloseAction = () =>
            {
                BuildVirtualColumn(connectionName, field, okCallback, builder, fieldsContext);
            };
            // OK only closes the dialog; the save happens in CloseAction and depends on
            // DialogResult.
            builder.OKCallback = showDialogParameter.Close;
        }

        public void NewVirtualColumn(ClientQueryVM clientQueryVm, CalculatedField field, ShowDialogParameter showDialogParameter, Action<CalculatedField> okCallback)
        {
            var builder = Factory.GetVirtualColumnBuilder();
            builder.Title = "Add Virtual Column";
            builder.IsShowColumnLabelEditor = true;
            builder.ColumnLabel = field.CustomLabel;

            var service = Factory.Service();
            service.Initialize(builder);

            var fieldsContext = new OutputFieldsContext(Factory, GetOutputFieldsExcept(clientQueryVm, field));
            service.LoadFields(builder, fieldsContext.OutputFieldNodes);

            // New columns start in text formula mode, and no stored formula or column is loaded
            // into the builder.
            service.ChangeBuilderMode(builder, EditorMode.Text);
            var connectionName = clientQueryVm.ServerQueryVms.Select(q => q.ConnectionName).FirstOrDefault();

            showDialogParameter.SetViewModel(builder).SetTitle("Add Virtual Column").CloseOnEscape(false);
            showDialogParameter.CloseAction = () =>
            {
                BuildVirtualColumn(connectionName, field, okCallback, builder, fieldsContext);
            };
            builder.OKCallback = showDialogParameter.Close;
        }

        /// <summary>
        /// Runs when the dialog closes. If DialogResult is false, the field is left unchanged and
        /// okCallback is not called. Otherwise the display label is resolved from the new label,
        /// and then the type, formula and Fields are rebuilt before okCallback gets the field.
        /// </summary>
        private void BuildVirtualColumn(string connectionName, CalculatedField field, Action<CalculatedField> okCallback, VirtualColumnBuilderController builder, OutputFieldsContext fieldsContext)
        {
            if (builder.DialogResult)
            {
                field.CustomLabel = builder.ColumnLabel;
                field.CustomDisplayLabel = Atlas.ResolveColumnLabel(connectionName, field.CustomLabel);

                BuildVirtualColumn(builder, field, fieldsContext);
                okCallback(field);
            }
        }
    }
}
