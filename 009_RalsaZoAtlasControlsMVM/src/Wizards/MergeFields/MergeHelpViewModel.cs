/*
 * Supplies the example tables shown in the merge help. Each table has eight rows of two
 * single-letter columns, one column per source. Flags on the cells mark which values the chosen
 * join would display. Each sample property builds a fresh list on every read. The link builder
 * passed in is only stored for the view.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldSelector;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.MergeFields
{
    public class MergeHelpViewModel : ViewModelBase
    {
        public MergeHelpViewModel(LinkBuilderViewModel linkBuilder)
        {
            LinkBuilder = linkBuilder;
        }

        public LinkBuilderViewModel LinkBuilder { get; set; }

        public static List<SampleRow> InnerJoinSample => CreateSample(isInner: true);

        public static List<SampleRow> OuterJoinSample => CreateSample(isInner: false);


        public static MergeHelpViewModel Sample => new MergeHelpViewModel(null);


        /// <summary>
        /// The two arrays line up with sampleData row by row, and Zip pairs them by index. Rows
        /// beyond the shorter sequence would get no flags.
        /// </summary>
        public static List<SampleRow> CreateSample(bool isInner)
        {
            string[][] sampleData = new string[][]
            {
                new string[] { "A", "A" },
                new string[] { "B", "B" },
                new string[] { "C", "D" },
                new string[] { "D", "G" },
                new string[] { "E", "K" },
                new string[] { "F", "M" },
                new string[] { "G", "S" },
                new string[] { "H", "Z" }
            };

            // Marks cells whose value appears in both columns. A and B match in their own rows. D
            // is in column 1 row 4 and column 2 row 3, and G is in column 1 row 7 and column 2 row
            // 4. Every other cell stays unmarked.
            var innerSelection = new bool[][]
            {
                new [] { true, true },
                new [] { true, true },
                new [] { false, true },
                new [] { true, true },
                new [] { false, false },
                new [] { false, false },
                new [] { true, false },
                new [] { false, false }
            };

            // Keeps every column 1 cell. In column 2, only A, B, D and G are marked, because those
            // are the values that also appear in column 1.
            var outerSelection = new bool[][]
            {
                new [] { true, true },
                new [] { true, true },
                new [] { true, true },
                new [] { true, true },
                new [] { true, false },
                new [] { true, false },
                new [] { true, false },
                new [] { true, false }
            };

            var rows = sampleData.Select(row => new SampleRow(row[0], row[1])).ToList();

            foreach (var p in rows.Zip(isInner ? innerSelection : outerSelection, (row, sel) => new { row, sel }))
            {
                // Index 0 drives the first source's cell and index 1 the second source's cell.
                p.row.Source1.IsSelected = p.sel[0];
                p.row.Source2.IsSelected = p.sel[1];
            }


            return rows;
        }
    }

    public class SampleRow
    {
        public SampleCell Source1 { get; set; }
        public SampleCell Source2 { get; set; }

        public SampleRow(string source1, string source2)
        {
            Source1 = new SampleCell(source1);
            Source2 = new SampleCell(source2);
        }
    }

    public class SampleCell
    {
        public string Value { get; set; }
        public bool IsSelected { get; set; }

        public SampleCell(string value)
        {
            Value = value;
        }
    }

}
