/*
 * Host example: the spreadsheet side the add-in's controller calls (IAddInCore), over the active
 * in-memory workbook. Content controls are workbook names; references such as "=Account" resolve to
 * the texts of the named cells. Members no job calls throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.Controls.MVM;

namespace AddInHost
{
    public class HostCore : IAddInCore
    {
        private readonly AddInHost _host;
        private readonly TaskScheduler _uiScheduler = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;

        public HostCore(AddInHost host)
        {
            _host = host;
        }

        private Workbook Book => _host.Book;

        public event Action<object> ValueChanged;
        public event Action<object> SelectionChanged;
        public event Action DocumentOpened;
        public event Action<IDropInfo> DropSnippet;

        public void RaiseDocumentOpened() { if (!IsBusy) DocumentOpened?.Invoke(); }
        public void RaiseDropSnippet(IDropInfo info) { if (!IsBusy) DropSnippet?.Invoke(info); }

        /// <summary>One piece of UI work at a time, as on the spreadsheet's UI thread.</summary>
        public TaskScheduler GetUIScheduler() => _uiScheduler;

        public object GetActiveSelection() => Book.Active;

        public bool IsSameNamedRange(string address1, string address2) => Locate(address1) == Locate(address2);

        public string[] GetControlNames() => Book.Names.Keys.ToArray();

        public ReferenceResolverBase GetReferenceResolver() => new ReferenceResolver(Resolve);

        public ControlResolverBase GetControlResolver() => new HostControlResolver(Resolve);

        /// <summary>The user picks the active cell.</summary>
        public string PickRange(string label, bool absoluteReference) => Book.Active.ToString();

        /// <summary>A field is a named input cell at the selection.</summary>
        public void InsertField(string name) => Book.Names[name] = new Block(Book.Active, 1, 1);

        public bool ContentNameExists(string contentName) => Book.Names.ContainsKey(contentName);

        public void SetTextContent(string controlName, string text) => Book[Book.Names[controlName].TopLeft] = text;

        public void RenameControlName(string oldName, string newName)
        {
            var block = Book.Names[oldName];
            Book.Names.Remove(oldName);
            Book.Names[newName] = block;
        }

        public IAddInDocument ActiveDocument => Book;

        public bool IsBusy { get; set; }

        public IStateScope BusyAndDisableEventsScope() => new BusyScope(this);

        public string GetActiveDocumentFilename() => Book.FileName;

        public List<ControlEntry> GetDocumentControls() => Book.Names.Select(n => new ControlEntry(n.Value.TopLeft.Sheet, n.Key)).ToList();

        public void SelectControl(ControlEntry control) => SelectControl(control.Id);

        public void SelectControl(string controlName) => Book.Active = Book.Names[controlName].TopLeft;

        public ControlEntry GetSelectedControl()
        {
            var name = Book.Names.FirstOrDefault(n => n.Value.Contains(Book.Active));
            return name.Key == null ? null : new ControlEntry(name.Value.TopLeft.Sheet, name.Key);
        }

        public string GetControlText(object control) => throw new NotSupportedException();
        public List<string> GetSheetNames() => throw new NotSupportedException();

        /// <summary>A name's top-left cell, or the cell an address names.</summary>
        private string Locate(string reference)
        {
            var name = (reference ?? "").TrimStart('=');
            return (Book.Names.TryGetValue(name, out var block) ? block.TopLeft : Cell.Parse(name, Book.Active.Sheet)).ToString();
        }

        /// <summary>A reference is a workbook name; its values are its cells' texts.</summary>
        private ResolveControlResult Resolve(ResolveControlParameter parameter)
        {
            var result = new ResolveControlResult { IsResolved = Book.Names.ContainsKey(parameter.ControlName ?? "") };
            if (result.IsResolved && !parameter.IsCheckExistOnly)
            {
                result.Values.AddRange(Book.Values(parameter.ControlName));
            }
            return result;
        }

        private class HostControlResolver : ControlResolverBase
        {
            private readonly GetControlValueDelegate _resolve;

            public HostControlResolver(GetControlValueDelegate resolve)
            {
                _resolve = resolve;
            }

            public override ResolveControlResult Resolve(ResolveControlParameter parameter) => _resolve(parameter);
        }

        /// <summary>Busy while held; the host raises no events while busy.</summary>
        private class BusyScope : IStateScope
        {
            private readonly HostCore _core;
            private readonly bool _wasBusy;

            public BusyScope(HostCore core)
            {
                _core = core;
                _wasBusy = core.IsBusy;
                core.IsBusy = true;
            }

            public void Dispose() => _core.IsBusy = _wasBusy;
        }
    }
}
