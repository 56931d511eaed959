/*
 * Turns a stored formula string into editor state by parsing the whole formula, choosing text,
 * link or value mode and filling the matching FormulaTextEditor instances. Filling an editor
 * resets it, collects tokens for referenced columns and nested expressions, and rewrites the
 * formula so each token becomes a numbered placeholder backed by a Variable from
 * IVariableOperations. Error helpers re-parse an editor's current formula and carry error
 * invalidation from a nested editor up to every enclosing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.EditorContext;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Visitor;
using RalsaZo.Atlas.CommonClient.Compiler;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class AtlasFormulaOperations : IAtlasFormulaOperations
    {
        public AtlasFormulaOperations(
            IFactory factory,
            IFormulaTextEditorOperations textEditorOperations,
            IVariableOperations variableOperations)
        {
            Factory = factory;
            TextEditorOperations = textEditorOperations;
            VariableOperations = variableOperations;
        }

        private IFactory Factory { get; }

        private IFormulaTextEditorOperations TextEditorOperations { get; set; }

        private IVariableOperations VariableOperations { get; set; }

        /// <summary>
        /// The whole formula is first parsed in raw syntax, and that result picks the branch. Each
        /// branch creates the editor, loads its inner editors and marks one active; only then is
        /// the editor installed on the builder and the mode set.
        /// </summary>
        public void LoadAtlasFormula(VirtualColumnBuilderController builder, string atlasFormula)
        {
            // The verbatim pattern is a backslash followed by n, so stored two-character escapes
            // become real line breaks before parsing.
            atlasFormula = atlasFormula.Replace(@"\n", Environment.NewLine);

            FormulaParser formulaParser = new FormulaParser();
            FormulaParser.ParseResult parseResult = formulaParser.ParseRaw(atlasFormula);

            EditorMode mode;
            FormulaEditorBase editor;

            // An unparsable formula still opens in text mode, with its text kept as it is and only
            // column references turned into variables.
            if (parseResult.HasError)
            {
                FormulaEditor textEditor = Factory.CreateTextFormulaEditor(builder);
                editor = textEditor;

                FormulaTextEditor textEditorInner = textEditor.EditorNavigation.Editor;

                LoadEditorRawAtlasFormula(textEditorInner, atlasFormula);
                SetActiveEditor(textEditorInner);

                mode = EditorMode.Text;
            }
            else if (atlasFormula.StartsWith("'") && atlasFormula.EndsWith("'") && atlasFormula.Length > 1)
            {
                var link = atlasFormula.Substring(1, atlasFormula.Length - 2);

                // Both groups are lazy and the pattern is anchored, so the first %%% splits:
                // "Go%%%a%%%b" gives label "Go" and URL "a%%%b". Each side needs at least one
                // character, and because . does not match line breaks, a link containing a new
                // line fails here and falls to text mode.
                Regex linkRegex = new Regex(@"^(?<TextFormula>(?<Label>.+?)%%%(?<URL>.+?))$");
                var linkMatch = linkRegex.Match(link);

                if (linkMatch.Success)
                {
                    URLFormulaEditor urlEditor = new URLFormulaEditor(builder, Factory);

                    editor = urlEditor;

                    EditorSyntax syntax = EditorSyntax.InnerTextFormat;

                    var label = linkMatch.Groups["Label"].Value;
                    var urlLink = linkMatch.Groups["URL"].Value;

                    FormulaTextEditorNavigation editorNavigation1 =
                        urlEditor.LabelEditorNavigation;

                    LoadEditorAtlasFormula(editorNavigation1.Editor, label, syntax);
                    SetActiveEditor(editorNavigation1.Editor);

                    FormulaTextEditorNavigation editorNavigation2 =
                        urlEditor.LinkEditorNavigation;

                    // SetActiveEditor is called for the link editor after the label editor, so the
                    // link editor gets the last call.
                    LoadEditorAtlasFormula(editorNavigation2.Editor, urlLink, syntax);
                    SetActiveEditor(editorNavigation2.Editor);

                    mode = EditorMode.Link;
                }
                else
                {
                    string atlasFormulaStripped = link;

                    FormulaEditor textEditor = Factory.CreateTextFormulaEditor(builder);

                    EditorSyntax syntax = EditorSyntax.InnerTextFormat;
                    FormulaTextEditorNavigation editorNavigation1 = textEditor.EditorNavigation;

                    LoadEditorAtlasFormula(editorNavigation1.Editor, atlasFormulaStripped, syntax);
                    editor = textEditor;
                    SetActiveEditor(editorNavigation1.Editor);

                    mode = EditorMode.Text;
                }
            }
            else
            {
                string atlasFormulaMinusQuotes = atlasFormula;

                var valueEditor = Factory.CreateTextFormulaEditor(builder);

                var syntax = EditorSyntax.ValueFormula;

                FormulaTextEditorNavigation editorNavigation = valueEditor.EditorNavigation;
                LoadEditorAtlasFormula(editorNavigation.Editor, atlasFormulaMinusQuotes, syntax);

                editor = valueEditor;
                SetActiveEditor(editorNavigation.Editor);

                mode = EditorMode.Value;
            }

            builder.Editor = editor;
            builder.SetEditorMode(mode);
        }

        /// <summary>
        /// Clears the editor, parses the formula with the parser method for the given syntax,
        /// collects tokens from the Visitor walk of the resulting node and rewrites the editor text
        /// with placeholders. An unknown syntax throws after the editor has already been cleared.
        /// </summary>
        public void LoadEditorAtlasFormula(FormulaTextEditor editor, string atlasFormula, EditorSyntax syntax)
        {
            ResetEditorToEmpty(editor);

            FormulaParser formulaParser = new FormulaParser();

            FormulaParser.ParseResult parseResult;

            switch (syntax)
            {
                case EditorSyntax.InnerTextFormat:
                    parseResult = formulaParser.ParseInnerText(atlasFormula);
                    break;
                case EditorSyntax.ValueFormula:
                    parseResult = formulaParser.ParseValue(atlasFormula);
                    break;
                case EditorSyntax.NestedValueFormula:
                    parseResult = formulaParser.ParseNestedValue(atlasFormula);
                    break;
                case EditorSyntax.RawFormula:
                    parseResult = formulaParser.ParseRaw(atlasFormula);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("syntax", syntax, null);
            }

            Visitor.Visitor visitor = new Visitor.Visitor();

            visitor.Visit(parseResult.Node);

            List<VisitorToken> tokens = visitor.Tokens;

            ReplaceEditorWithTokens(editor, atlasFormula, syntax, tokens);
        }

        /// <summary>
        /// Used when the formula does not parse, so no syntax tree exists and the only tokens are
        /// column references found by COLUMN_REGEX_PATTERN. Regex.Matches yields them left to
        /// right, the ascending order ReplaceEditorWithTokens relies on.
        /// </summary>
        private void LoadEditorRawAtlasFormula(FormulaTextEditor editor, string atlasFormula)
        {
            ResetEditorToEmpty(editor);

            var syntax = EditorSyntax.RawFormula;
            var tokens = new List<VisitorToken>();

            var matches =
                Regex.Matches(atlasFormula, FormulaConstants.COLUMN_REGEX_PATTERN)
                .OfType<Match>()
                .ToList();

            foreach (var match in matches)
            {
                var token = new ColumnValueNode(match.Value);
                // Compiler ranges end inclusively, so a match at index 4 of length 6 covers 4
                // through 9.
                token.Range = new Range(match.Index, match.Index + match.Length - 1, 0);

                tokens.Add(new VisitorToken(token, null));
            }

            ReplaceEditorWithTokens(editor, atlasFormula, syntax, tokens);
        }

        private void ResetEditorToEmpty(FormulaTextEditor editor)
        {
            TextEditorOperations.SetEditorText(editor, string.Empty, false);
            editor.SetVariables(new List<Variable>());
        }

        /// <summary>
        /// Walks the tokens in order, copying the text between them and putting a placeholder where
        /// each token's FullRange was. Tokens must be sorted and must not overlap. Example: a
        /// 12-character formula with one token over 4 through 8 becomes characters 0 to 3, then
        /// [[0]], then characters 9 to 11.
        /// </summary>
        private void ReplaceEditorWithTokens(FormulaTextEditor editor, string formula, EditorSyntax syntax, List<VisitorToken> tokens)
        {
            int lastPosition = 0;

            System.Text.StringBuilder newFormula = new System.Text.StringBuilder();
            string inputFormula = formula;
            List<Variable> variables = new List<Variable>();

            foreach (VisitorToken token in tokens)
            {
                RalsaZo.Atlas.CommonClient.Compiler.Range range = token.FullRange;

                if (range.Start > lastPosition)
                {
                    string text = inputFormula.Substring(lastPosition, range.Start - lastPosition);
                    newFormula.Append(text);
                }

                // The variable is built from the token and the full original formula; its
                // placeholder number is its position in the new list.
                Variable variable = VariableOperations.CreateVariable(editor, token, inputFormula, this);
                string variableText = Variable.AddVariable(variables, variable);

                newFormula.Append(variableText);

                // Range.End is inclusive, so copying resumes one character after it.
                lastPosition = range.End + 1;
            }

            if (lastPosition < inputFormula.Length)
            {
                newFormula.Append(inputFormula.Substring(lastPosition));
            }

            string replacedFormula = newFormula.ToString();

            // Variables and syntax are installed before the text, so the placeholders already have
            // their variables when the text is set.
            editor.SetVariables(variables);

            TextEditorOperations.SetEditorSyntax(editor, syntax);
            TextEditorOperations.SetEditorText(editor, replacedFormula, false);
        }

        /// <summary>
        /// Invalidates this editor's error, then repeats for each parent until one has no
        /// ParentEditor, so a change in a nested expression refreshes every enclosing editor.
        /// </summary>
        public static void EvaluateEditorErrors(FormulaTextEditor editor)
        {
            editor.InvalidateError();

            if (editor.ParentEditor != null)
            {
                EvaluateEditorErrors(editor.ParentEditor);
            }
        }

        /// <summary>
        /// Re-parses the editor's current formula with the parser for its syntax and returns the
        /// whole result; callers read HasError and Error from it.
        /// </summary>
        public static FormulaParser.ParseResult GetEditorAtlasFormulaError(FormulaTextEditor editor)
        {
            string atlasFormula = editor.GetAtlasFormula();
            EditorSyntax syntax = editor.Syntax;

            FormulaParser formulaParser = new FormulaParser();
            FormulaParser.ParseResult parseResult;

            switch (syntax)
            {
                case EditorSyntax.InnerTextFormat:
                    parseResult = formulaParser.ParseInnerText(atlasFormula);
                    break;
                case EditorSyntax.ValueFormula:
                    parseResult = formulaParser.ParseValue(atlasFormula);
                    break;
                case EditorSyntax.NestedValueFormula:
                    parseResult = formulaParser.ParseNestedValue(atlasFormula);
                    break;
                case EditorSyntax.RawFormula:
                    parseResult = formulaParser.ParseRaw(atlasFormula);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return parseResult;
        }

        private void SetActiveEditor(FormulaTextEditor editor)
        {
            TextEditorOperations.SetActiveEditor(editor);
        }
    }
}
