/*
 * Checks the formula layer through direct calls, with no state shared between tests.
 * ValueEvaluator computes arithmetic and format text. AtlasFormulaParser turns format text into a
 * node tree whose ranges index back into that text. ParameterParser splits the argument lists of
 * an Excel formula's calls. DirtyQueriesFinder picks the queries to refresh, reading cells through
 * the nested Workbook class. Workbook serves as both the finder's host and its resolver host by
 * handing itself out, and it answers every cell read from its Cells dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Office;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.Excel;
using RalsaZo.Atlas.CommonClient.AddIn.Excel.ControlResolver;
using RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser;
using RalsaZo.Atlas.CommonClient.Compiler;
using RalsaZo.Atlas.CommonClient.Compiler.Visitors;
using Xunit;

namespace RalsaZo.Atlas.Tests.P008
{
    /// <summary>
    /// Rules of 008's formula parser, Excel-formula scanner and control resolution.
    /// </summary>
    public class CommonClientRulesTests
    {
        [Fact]
        public void FormulaParser_KeepsPrecedenceAndTheRangesTheEditorCutsTokensBy()
        {
            // 2 + 3 * 4 gives 14 only if multiplication binds tighter (3*4=12, then +2). The
            // parenthesized form gives 5*4=20, so the two lines together pin down precedence.
            var evaluator = new ValueEvaluator();
            Assert.Equal(14m, evaluator.EvaluateValue("2 + 3 * 4"));
            Assert.Equal(20m, evaluator.EvaluateValue("(2 + 3) * 4"));
            // With no column names, values or types, a comparison still evaluates, and
            // EvaluateFormat returns it as a boolean rather than text.
            Assert.Equal(true, evaluator.EvaluateFormat("1 + 1 = 2", new string[0], new object[0], new string[0]));

            // Format text mixes literal words with a label variable (@[C0]), a nested expression
            // (%(...)) and a brace format, which the parser attaches to the expression before it.
            const string text = "Total @[C0] = %([C1]+[C2]){N2}";
            // The 10 is an offset. Range.Start and Length index the text itself, while
            // StartWithOffset adds the offset: "Total " is 6 characters, so @[C0] starts at 6 and
            // reports 16.
            var root = Assert.IsType<FormatExpressionNode>(new AtlasFormulaParser().ParseInnerFormat(text, 10));
            // Each variable or formatted expression becomes a numbered placeholder, in order of
            // appearance, and a child of the root at the same index.
            Assert.Equal("Total {0} = {1}", root.Format);
            var label = Assert.IsType<ColumnVariableNode>(root.Children[0]);
            Assert.Equal("@", label.Op);
            Assert.Equal("@[C0]", text.Substring(label.Range.Start, label.Range.Length));
            Assert.Equal(16, label.Range.StartWithOffset);
            var format = Assert.IsType<CustomFormatNode>(root.Children[1]);
            Assert.Equal("N2", format.CustomFormat);
            // The format node's range spans only the braces and the format name, while its first
            // child's range covers the expression being formatted.
            Assert.Equal("{N2}", format.Range.GetText(text));
            Assert.Equal("%([C1]+[C2])", format.Children[0].Range.GetText(text));
            Assert.IsType<NestedExpressionNode>(format.Children[0]);

            // A label variable reads the column label, and text braces stay literal.
            Assert.Equal("{Qty}: 3", evaluator.EvaluateFormat("'{@[C0]}: %[C0]'", new[] { "Qty" }, new object[] { 3 }, new[] { "Integer" }));
        }

        [Fact]
        public void FormulaParser_ReportsErrorsWithoutThrowingWhenAsked()
        {
            // With IsRaiseException false, a failed parse returns null and leaves the reason, with
            // a position in the formula, in ErrorMessage instead of throwing.
            var parser = new AtlasFormulaParser { IsRaiseException = false };
            Assert.Null(parser.ParseValueFormula("sum [C1]"));
            Assert.Equal("Error at position 5: '(' expected after 'sum'", parser.ErrorMessage);
            // An unclosed brace inside quoted text is an error. A percent sign followed by a space
            // is kept as plain text, and that successful parse clears the earlier ErrorMessage.
            Assert.Null(parser.Parse("'%[C1]{0.00'"));
            Assert.Equal("Error at position 7: '}' expected", parser.ErrorMessage);
            Assert.NotNull(parser.Parse("'100% sure'"));
            Assert.Null(parser.ErrorMessage);
            // Value mode starts from an empty formula.
            Assert.Equal("", Assert.IsType<FormatExpressionNode>(parser.Parse("")).Format);
            Assert.Null(parser.ErrorMessage);

            // [C0] takes its type from the first entry of ColumnTypes, so a String column fails
            // DATE's first argument. Assert.Throws demands exactly Exception, not a subclass.
            var types = new EvaluateTypeVisitor { ColumnTypes = new List<string> { "String" } };
            var ex = Assert.Throws<Exception>(() => types.VisitNode(new AtlasFormulaParser().Parse("date([C0], 1, 1)")));
            Assert.Equal("DATE: expects number, but was String at argument 1", ex.Message);
        }

        [Fact]
        public void ParameterParser_ReadsArgumentsOfNestedCalls()
        {
            // Commas inside the quoted "a,b", inside IF(...) and inside (B1) must not split the
            // outer call's three arguments.
            const string formula = "=AtlasXL(\"a,b\", IF(A1>0, \"x\", \"y\"), (B1))";

            // Parsing starts at the outer call's opening parenthesis and returns one group per
            // parenthesized list, each argument held as a range into the formula.
            var groups = ParameterParser.Parse(formula, formula.IndexOf('('));

            Assert.Equal(new[] { "\"a,b\"", "IF(A1>0, \"x\", \"y\")", "(B1)" }, groups[0].Arguments.Select(a => a.GetText(formula)));
            // Inner groups follow the outer one, the last closed first.
            Assert.Equal(new[] { "B1" }, groups[1].Arguments.Select(a => a.GetText(formula)));
            Assert.Equal(new[] { "A1>0", "\"x\"", "\"y\"" }, groups[2].Arguments.Select(a => a.GetText(formula)));
        }

        [Fact]
        public void DirtyQueriesFinder_FindsQueriesWhoseFilterCellsChangedWithTheirDependents()
        {
            // Each query is built with a reference and a value. The results show that a query
            // counts as dirty when its referenced cell now holds something other than that value,
            // and that a query referring to a dirty query is dirty too.
            var book = new Workbook();
            book.Add(CommonClientJobsTests.Query("Orders", "=Customer", "C1"));
            book.Add(CommonClientJobsTests.Query("Lines", "=Orders", ""));
            book.Add(CommonClientJobsTests.Query("Regional", "=Region", "North"));
            book.Add(CommonClientJobsTests.Query("Rows", "[@Id]", "7"));
            book.Cells["Customer"] = "C2";
            book.Cells["Region"] = "North";
            // In Workbook, a range is just the query id, so the relative reference [@Id] of Rows
            // resolves to the cell Rows.Id.
            book.Cells["Rows.Id"] = "7";

            var result = new DirtyQueriesFinder(book).Find();

            // Orders is dirty because its cell holds C2, not C1. Lines follows as its dependent.
            // Regional (North) and Rows (7) still match their values and stay out.
            Assert.Equal(new[] { "Orders", "Lines" }, result.Result.Select(q => q.ContentControlTitle));

            // Changing the relative cell alone makes Rows dirty as well, and it is listed after
            // the first two.
            book.Cells["Rows.Id"] = "8";
            Assert.Equal(new[] { "Orders", "Lines", "Rows" }, new DirtyQueriesFinder(book).Find().Result.Select(q => q.ContentControlTitle));
        }

        /// <summary>
        /// A workbook of named cells ("Name" or "Table.Column"); each query's table is named after it.
        /// </summary>
        private class Workbook : IDirtyQueriesFinderHost, IExcelControlResolverHost
        {
            /// <summary>
            /// Queries are found by ContentControlTitle, which serves here as query id, range and
            /// table name at once.
            /// </summary>
            private readonly List<ClientQuery> _queries = new List<ClientQuery>();
            /// <summary>
            /// Set and cleared through the host interface. Only RelativeColumn references read it,
            /// and they use it as the table part of the cell name.
            /// </summary>
            private object _referenceRange;
            public Dictionary<string, string> Cells { get; } = new Dictionary<string, string>();

            public void Add(ClientQuery query) => _queries.Add(query);
            public bool HasActiveWorkbook => true;
            public IExcelControlResolverHost CreateResolverHost() => this;
            public ClientQuery GetQueryById(string queryId) => _queries.FirstOrDefault(q => q.ContentControlTitle == queryId);
            public IEnumerable<QueryDetails> GetQueryDetailsOnly() => _queries.Select(q => QueryDetails.Create(q.ContentControlTitle, q));
            public void ResetReferenceRange() => _referenceRange = null;
            public object GetRange(string queryId) => queryId;
            public void SetReferenceRange(object range) => _referenceRange = range;

            /// <summary>
            /// Builds the cell name by reference kind: a relative column uses the reference range
            /// plus the column, a table column uses the table plus the column, and anything else
            /// uses the name alone. For example, range Rows with column Id gives Rows.Id. An
            /// unknown name returns null, not an empty list.
            /// </summary>
            public List<object> GetValues(AtlasReference reference, bool isFormatted)
            {
                var name = reference.Format == AddressFormat.RelativeColumn ? _referenceRange + "." + reference.ColumnName
                    : reference.IsTableColumn ? reference.Name + "." + reference.ColumnName : reference.Name;
                return Cells.TryGetValue(name, out var value) ? new List<object> { value } : null;
            }
        }
    }
}
