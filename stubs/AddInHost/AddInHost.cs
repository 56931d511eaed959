/*
 * Host example (stand-in for the spreadsheet application that loads the add-in, which cannot run
 * here): creates the real AtlasController with the real AtlasIO and a client factory returning the
 * client-service stand-in, starts it, and runs the add-in's jobs over an in-memory workbook by
 * pressing ribbon buttons, raising the spreadsheet's events or calling the controller as the
 * add-in's panes would.
 */
using System;
using System.IO;
using System.Linq;
using ClientServiceStandIn;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.CommonClient.AddIn;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.Controls.MVM;

namespace AddInHost
{
    public class AddInHost
    {
        /// <summary>
        /// The add-in's files (user settings under APPDATA, workspaces and snippets under the
        /// client's saved-queries folder) are kept in workFolder; the sample workspace is copied
        /// there when absent.
        /// </summary>
        public AddInHost(string workFolder)
        {
            Directory.CreateDirectory(workFolder);
            Environment.SetEnvironmentVariable("APPDATA", workFolder);
            var sample = Path.Combine(Path.GetDirectoryName(typeof(AddInHost).Assembly.Location), "Sample", "Workspaces");
            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(workFolder, "Workspaces", file.Substring(sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!File.Exists(target)) File.Copy(file, target);
            }
            Client = new DemoClientService(workFolder);
            Book = new Workbook("Book1.xlsx");
            Core = new HostCore(this);
            AddIn = new HostAddIn(this);
            View = new HostView();
            Ribbon = new HostRibbon();
        }

        public DemoClientService Client { get; }
        public Workbook Book { get; private set; }
        public HostCore Core { get; }
        public HostAddIn AddIn { get; }
        public HostView View { get; }
        public HostRibbon Ribbon { get; }
        public AtlasController Controller { get; private set; }

        /// <summary>Loads the add-in and waits until it has enabled itself.</summary>
        public AtlasController Start()
        {
            Controller = new AtlasController(Core, AddIn, View, Ribbon, new AtlasIO(), () => Client);
            Controller.Initialize().Wait();
            return Controller;
        }

        /// <summary>A snippet of the add-in's current workspace.</summary>
        public AtlasSnippet LoadSnippet(string title)
        {
            return Controller.CurrentWorkspace.LoadSnippet(Controller.CurrentWorkspace.GetSnippetFile(null, title).FullName);
        }

        public ClientQuery SnippetQuery(string title) => LoadSnippet(title).Queries.OfType<ClientQuery>().First();

        /// <summary>Inserts a query at the given cell, as the add-in does when a query is built.</summary>
        public AddInRunQueryResult InsertQuery(ClientQuery query, string address)
        {
            Book.Active = Cell.Parse(address, Book.Active.Sheet);
            return Controller.InsertQuery(new RunQueryParameter(query, CacheRunMode.Auto));
        }

        /// <summary>
        /// Opens a workbook that holds the snippet's queries as saved queries, each on a sheet of its
        /// own name, and the given input cells ("Name=Value", named cells on sheet "Inputs").
        /// </summary>
        public Workbook Open(string snippetTitle, params string[] inputs)
        {
            var queries = LoadSnippet(snippetTitle).Queries.OfType<ClientQuery>().ToList();
            var book = new Workbook(snippetTitle + ".xlsx", new[] { "Inputs" }.Concat(queries.Select(q => q.ContentControlTitle)).ToArray());
            for (var i = 0; i < inputs.Length; i++)
            {
                var pair = inputs[i].Split(new[] { '=' }, 2);
                book.Names[pair[0]] = new Block(new Cell("Inputs", i + 1, 2), 1, 1);
                book[new Cell("Inputs", i + 1, 1)] = pair[0];
                book[new Cell("Inputs", i + 1, 2)] = pair[1];
            }
            foreach (var query in queries)
            {
                book.Queries.SaveQuery(query.ContentControlTitle, query);
                book.Names[query.ContentControlTitle] = new Block(new Cell(query.ContentControlTitle, 1, 1), 1, 1);
            }
            Book = book;
            Core.RaiseDocumentOpened();
            return book;
        }

        /// <summary>Drags a snippet from the add-in's library and drops it on a cell.</summary>
        public void DropSnippet(AtlasSnippet snippet, string address)
        {
            Controller.BeginDragSnippet(snippet);
            Core.RaiseDropSnippet(new DropInfo(Cell.Parse(address, Book.Active.Sheet)));
            Controller.EndDragSnippet();
        }

        /// <summary>The workbook's named blocks and their cells, as text.</summary>
        public string Dump()
        {
            return string.Join(Environment.NewLine, Book.Names.OrderBy(n => n.Value.TopLeft.ToString()).Select(n =>
                $"{n.Key} ({n.Value.TopLeft}):" + string.Concat(Enumerable.Range(0, n.Value.Rows).Select(r => Environment.NewLine + "  " +
                string.Join(" | ", Enumerable.Range(0, n.Value.Cols).Select(c => Book[n.Value.TopLeft.Offset(r, c)])))))); 
        }
    }
}
