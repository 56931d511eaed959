/*
 * Host example (stand-in for the spreadsheet the add-in is loaded into): an in-memory workbook of
 * sheets with text cells, workbook names over cell blocks (the add-in's content controls, e.g. a
 * report or an input field) and the document's saved Atlas queries. It is the IAddInDocument the
 * controller keeps its panes and context on. Cells are addressed as "Sheet1!B3".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RalsaZo.Atlas.Controls.MVM;
using RalsaZo.Atlas.Controls.MVM.Projects;

namespace AddInHost
{
    public class Cell
    {
        public Cell(string sheet, int row, int col)
        {
            Sheet = sheet;
            Row = row;
            Col = col;
        }

        public string Sheet { get; }
        public int Row { get; }
        public int Col { get; }

        public Cell Offset(int rows, int cols) => new Cell(Sheet, Row + rows, Col + cols);

        /// <summary>"Sheet1!B3" or "B3" (on the given sheet).</summary>
        public static Cell Parse(string address, string defaultSheet)
        {
            var parts = address.TrimStart('=').Split('!');
            var cell = parts.Last().Replace("$", "");
            var letters = new string(cell.TakeWhile(char.IsLetter).ToArray()).ToUpperInvariant();
            return new Cell(parts.Length > 1 ? parts[0] : defaultSheet, int.Parse(cell.Substring(letters.Length)),
                letters.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1));
        }

        public override string ToString()
        {
            var letters = "";
            for (var n = Col; n > 0; n = (n - 1) / 26) letters = (char)('A' + (n - 1) % 26) + letters;
            return $"{Sheet}!{letters}{Row}";
        }
    }

    /// <summary>A rectangle of cells from its top-left cell.</summary>
    public class Block
    {
        public Block(Cell topLeft, int rows, int cols)
        {
            TopLeft = topLeft;
            Rows = rows;
            Cols = cols;
        }

        public Cell TopLeft { get; }
        public int Rows { get; }
        public int Cols { get; }

        public bool Contains(Cell cell) => cell.Sheet == TopLeft.Sheet && cell.Row >= TopLeft.Row && cell.Row < TopLeft.Row + Rows
                                           && cell.Col >= TopLeft.Col && cell.Col < TopLeft.Col + Cols;

        public IEnumerable<Cell> Cells => Enumerable.Range(0, Rows).SelectMany(r => Enumerable.Range(0, Cols).Select(c => TopLeft.Offset(r, c)));
    }

    public class Workbook : IAddInDocument
    {
        private readonly Dictionary<string, string> _cells = new Dictionary<string, string>();
        private readonly Dictionary<TaskPaneId, HostPane> _panes = new Dictionary<TaskPaneId, HostPane>();

        public Workbook(string fileName, params string[] sheets)
        {
            FileName = fileName;
            Sheets = sheets.Length > 0 ? sheets.ToList() : new List<string> { "Sheet1" };
            Active = new Cell(Sheets[0], 1, 1);
        }

        public string FileName { get; }
        public List<string> Sheets { get; }
        public Cell Active { get; set; }
        public Dictionary<string, Block> Names { get; } = new Dictionary<string, Block>(StringComparer.OrdinalIgnoreCase);
        public DocumentQueryManager Queries { get; } = new DocumentQueryManager();
        public object Context { get; set; }

        public string this[Cell cell]
        {
            get => _cells.TryGetValue(cell.ToString(), out var text) ? text : null;
            set
            {
                if (string.IsNullOrEmpty(value)) _cells.Remove(cell.ToString());
                else _cells[cell.ToString()] = value;
            }
        }

        public string this[string address]
        {
            get => this[Cell.Parse(address, Active.Sheet)];
            set => this[Cell.Parse(address, Active.Sheet)] = value;
        }

        /// <summary>The non-empty texts of a named block, row by row.</summary>
        public List<string> Values(string name) => Names[name].Cells.Select(c => this[c]).Where(t => !string.IsNullOrEmpty(t)).ToList();

        /// <summary>Empties the block's cells and removes its name.</summary>
        public void Clear(string name)
        {
            if (Names.TryGetValue(name, out var block))
            {
                foreach (var cell in block.Cells) this[cell] = null;
                Names.Remove(name);
            }
        }

        public IAtlasTaskPane FindPane(TaskPaneId id) => _panes.TryGetValue(id, out var pane) ? pane : null;

        public IAtlasTaskPane CreatePane(TaskPaneId id) => _panes[id] = new HostPane((PaneDock)id);
    }

    /// <summary>A task pane of the workbook window: holds the view model the add-in shows in it.</summary>
    public class HostPane : IAtlasTaskPane
    {
        private object _viewModel;

        public HostPane(PaneDock dock)
        {
            Dock = dock;
        }

        public bool Visible { get; set; }
        public PaneDock Dock { get; }
        public void SetViewModel(object viewModel) => _viewModel = viewModel;
        public object GetViewModel() => _viewModel;
        public bool IsWrapperFor(object pane) => throw new NotSupportedException();
        public Rect GetDimensions() => throw new NotSupportedException();
    }
}
