/*
 * Host example: the add-in's window side (IAddInView) and ribbon (IAddInRibbon). Messages are
 * printed, errors also kept; dialogs are answered as a user would, the verify dialog from what the
 * example was told (Told).
 * Members no job calls throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Controls.MVM;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;

namespace AddInHost
{
    /// <summary>What the user would answer.</summary>
    public class UserAnswers
    {
        /// <summary>Data sources to remap in the verify dialog: old name to a live connection.</summary>
        public Dictionary<string, string> Remap { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public class HostView : IAddInView
    {
        public UserAnswers Told { get; } = new UserAnswers();
        public List<string> Errors { get; } = new List<string>();
        /// <summary>Data source groups of the last verify dialog, "name: ok/error".</summary>
        public List<string> VerifiedConnections { get; } = new List<string>();

        private void Say(List<string> list, string text)
        {
            list.Add(text);
            Console.WriteLine(text);
        }

        public void ShowErrorMessage(string message, params Exception[] exceptions)
        {
            Say(Errors, "ERROR " + string.Join(": ", new[] { message }.Concat(exceptions.Select(e => e?.GetBaseException().Message))));
        }

        public void ShowInfoMessage(string message) => Console.WriteLine(message);

        public string LogError(string message, params Exception[] exceptions)
        {
            ShowErrorMessage(message, exceptions);
            return Errors.Last();
        }

        public MessageBoxResult ShowMessage(string message, string title, MessageBoxButton button, MessageBoxImage icon)
        {
            // The user agrees.
            Console.WriteLine($"{title}: {message}");
            // No box is shown here, unlike WPF's MessageBox, which waits for the user's click.
            // This returns at once: OK for the OK and OKCancel button sets, and Yes for any other
            // set, including YesNo and YesNoCancel.
            return button == MessageBoxButton.OK || button == MessageBoxButton.OKCancel ? MessageBoxResult.OK : MessageBoxResult.Yes;
        }

        public FileInfo ShowSaveDialog(string title, string extension) => ShowSaveDialog(title, extension, null);
        /// <summary>File dialogs: the user cancels.</summary>
        public FileInfo ShowSaveDialog(string title, string extension, string fileName) => null;
        public FileInfo ShowOpenDialog(string title, string extension) => null;

        /// <summary>
        /// A modal dialog: shown, answered, closed. The verify-connections dialog gets the remaps
        /// the user was told (Replace), or is cancelled when there are none.
        /// </summary>
        public void ShowPopup(ShowDialogParameter parameter)
        {
            var window = new HostWindow(parameter);
            parameter.Window = window;
            Console.WriteLine($"[dialog] {parameter.Title}");
            parameter.LoadedActionAsync?.Invoke().Wait();
            if (parameter.ViewModel is IViewModelDialog dialog)
            {
                dialog.CloseRequest += window.Close;
            }
            if (parameter.ViewModel is VerifyConnectionDialogViewModel verify)
            {
                AnswerVerify(verify.VerifyConnection);
            }
            window.Close();
        }

        private void AnswerVerify(VerifyConnectionViewModel verify)
        {
            VerifiedConnections.Clear();
            foreach (var group in verify.Connections)
            {
                Say(VerifiedConnections, $"{group.OriginalConnectionName}: {(group.IsError ? "error" : "ok")}");
                group.IsSelected = Told.Remap.TryGetValue(group.OriginalConnectionName, out var target);
                if (group.IsSelected)
                {
                    group.TargetServiceName = target;
                }
            }
            var command = verify.Connections.Any(g => g.IsSelected) ? verify.ReplaceConnectionCommand : verify.CancelCommand;
            command.Execute(null);
        }

        public IDisposable CreateBusyCursor() => new Busy();

        public Dispatcher GetDispatcher() => Dispatcher.CurrentDispatcher;

        public void EnsureSynchronizationContext()
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            }
        }

        public FileInfo[] ShowOpenDialogMultiFiles(string title, string extension) => throw new NotSupportedException();
        public DirectoryInfo ShowPickFolderDialog(string title) => throw new NotSupportedException();
        public void ShowPickControlDialog(PickControlViewModel viewModel) => throw new NotSupportedException();
        public void ShowProgressDialog(object progressViewModel, Action action) => throw new NotSupportedException();
        public Image RenderProject(Project project) => throw new NotSupportedException();

        private class Busy : IDisposable
        {
            public void Dispose()
            {
            }
        }

        /// <summary>The open dialog; closing asks the dialog's closing check, then reports it closed.</summary>
        private class HostWindow : IWindow
        {
            private readonly ShowDialogParameter _parameter;

            public HostWindow(ShowDialogParameter parameter)
            {
                _parameter = parameter;
            }

            public void Close()
            {
                if (_parameter.Window == this && (_parameter.ClosingAction == null || _parameter.ClosingAction()))
                {
                    _parameter.RaiseClosed();
                }
            }

            public void Hide()
            {
            }

            public void Unhide()
            {
            }

            public System.Threading.Tasks.Task DispatcherBeginInvoke(Action action, DispatcherPriority priority) => throw new NotSupportedException();
        }
    }

    public class HostButton : IAddInButton
    {
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public event Action Clicked;

        /// <summary>The user presses the button.</summary>
        public void Invoke()
        {
            if (IsEnabled && IsVisible) Clicked?.Invoke();
        }
    }

    public class HostRibbon : IAddInRibbon
    {
        public IAddInButton New { get; } = new HostButton();
        public IAddInButton Snippets { get; } = new HostButton();
        public IAddInButton CopySnippet { get; } = new HostButton();
        public IAddInButton PasteSnippet { get; } = new HostButton();
        public IAddInButton OpenSnippet { get; } = new HostButton();
        public IAddInButton ManageWorkspaces { get; } = new HostButton();
        public IAddInButton ManageSnippets { get; } = new HostButton();
        public IAddInButton DataInspector { get; } = new HostButton();
        public IAddInButton FilterInspector { get; } = new HostButton();
        public IAddInButton StyleInspector { get; } = new HostButton();
        public IAddInButton Label { get; } = new HostButton();
        public IAddInButton Upload { get; } = new HostButton();
        public IAddInButton Batch { get; } = new HostButton();
        public IAddInButton Refresh { get; } = new HostButton();
        public IAddInButton RefreshAll { get; } = new HostButton();
        public IAddInButton RefreshSelection { get; } = new HostButton();
        public IAddInButton RefreshReports { get; } = new HostButton();
        public IAddInButton RefreshCaches { get; } = new HostButton();
        public IAddInButton RefreshFormulasUdf { get; } = new HostButton();
        public IAddInButton RefreshFormulasNative { get; } = new HostButton();
        public IAddInButton RefreshFormulas { get; } = new HostButton();
        public IAddInButton Parameters { get; } = new HostButton();
        public IAddInButton Navigation { get; } = new HostButton();
        public IAddInButton CacheList { get; } = new HostButton();
        public IAddInButton ValidateConnections { get; } = new HostButton();
        public IAddInButton FindFirstDataSource { get; } = new HostButton();
        public IAddInButton RemapDataSource { get; } = new HostButton();
        public IAddInButton RemapWorkbook { get; } = new HostButton();
        public IAddInButton EditOptions { get; } = new HostButton();

        public string Title { get; private set; }

        /// <summary>Designing a new query is offered to a designer licence only.</summary>
        public void Load(string title, LicTypeAccessVisibility capabilities)
        {
            Title = title;
            New.IsVisible = capabilities.IsDesigner;
        }
    }
}
