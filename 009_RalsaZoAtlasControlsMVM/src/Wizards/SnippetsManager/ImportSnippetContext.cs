/*
 * Holds the values the snippet wizards pass between steps: source file, workspace, folder, title,
 * and whether a snippet with that title already exists. Each setter raises a property-change
 * notification, so other steps and Next labels can follow the change.
 */
using System.IO;
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public class ImportSnippetContext : ViewModelBase
    {
        private FileInfo _snippetFile;
        private CommonClient.IWorkspace _workspace;
        private ImportDirNode _directory;
        private string _snippetTitle;
        private bool _isSnippetExists;

        public CommonClient.IWorkspace Workspace
        {
            get { return _workspace; }
            set { Set(() => this.Workspace, ref _workspace, value); }
        }

        public ImportDirNode Directory
        { 
            get { return this._directory; }
            set { Set(() => this.Directory, ref _directory, value); }
        }

        public FileInfo SnippetFile {
            get { return _snippetFile; }
            set { 
                // Set returns true only when the value changed, so the title is reset only when a
                // different file is chosen. For example, "Q3 Balance.snippet" gives the title "Q3
                // Balance", and clearing the file clears the title.
                if (Set(() => this.SnippetFile, ref _snippetFile, value)) {
                    _snippetFile = value;
                    if(value != null) {
                        this.SnippetTitle = Path.GetFileNameWithoutExtension(value.Name);
                    } else {
                        this.SnippetTitle = string.Empty;
                    }
                }
            }
        }

        public string SnippetTitle {
            get { return _snippetTitle; }
            set { Set(() => this.SnippetTitle, ref _snippetTitle, value); }
        }

        public bool IsSnippetExists
        {
            get { return _isSnippetExists; }
            set { Set(() => this.IsSnippetExists, ref _isSnippetExists, value); }
        }
    }
}
