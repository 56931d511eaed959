/*
 * Wraps a SnippetNode as one row of the snippet list. Delete, duplicate and rename work directly
 * on the snippet file on disk, then report through Events so the owning list can rebuild itself.
 * Edit, share, move/copy and connection management are only forwarded to Callback. Renaming takes
 * two steps: BeginRenameCommand sets IsInRename, and RenameCommand receives the new name. Every
 * command property builds a new RelayCommand on each get.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public class SnippetNode2 : ViewModelBase
    {
        public SnippetNode2(
            IAtlasController atlas,
            SnippetNode snippetNode,
            ISnippetNode2Callback callback,
            ISnippetNode2Events events)
        {
            this.Atlas = atlas;
            this.SnippetNode = snippetNode;
            this.Callback = callback;
            this.Events = events;
        }

        public SnippetNode SnippetNode { get; set; }
        public ISnippetNode2Callback Callback { get; set; }
        public ISnippetNode2Events Events { get; set; }

        public IAtlasController Atlas { get; set; }



        public RelayCommand DeleteCommand
        {
            get
            {
                return new RelayCommand(OnDelete);
            }
        }

        public RelayCommand DuplicateCommand
        {
            get
            {
                return new RelayCommand(OnDuplicate);
            }
        }

        public RelayCommand BeginRenameCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        this.IsInRename = true;
                    }
                    catch(Exception e)
                    {
                        this.Atlas.ShowErrorMessage("Unexpected when entering rename mode.", e);
                    }
                });
            }
        }

        public RelayCommand EditCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        this.Callback.OnEditSnippet(this.SnippetNode);
                    }
                    catch(Exception e)
                    {
                        this.Atlas.ShowErrorMessage("Unexpected error when editing snippet.", e);
                    }
                });
            }
        }

        public RelayCommand ShareCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        this.Callback.OnShareSnippet(this.SnippetNode);
                    }
                    catch(Exception e)
                    {
                        this.Atlas.ShowErrorMessage("Unexpected error when sharing snippet.", e);
                    }
                });
            }
        }

        public RelayCommand MoveCopyCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        this.Callback.OnMoveCopySnippet(this.SnippetNode);
                    }
                    catch(Exception e)
                    {
                        this.Atlas.ShowErrorMessage("Unexpected error when performing move/copy.", e);
                    }
                });
            }
        }

        public RelayCommand ManageConnectionCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        this.Callback.OnManageSnippetConnection(this.SnippetNode);
                    }
                    catch(Exception e)
                    {
                        this.Atlas.ShowErrorMessage("Unexpected error when managing snippet's data sources.", e);
                    }
                });
            }
        }

        public RelayCommand<string> RenameCommand
        {
            get
            {
                return new RelayCommand<string>(OnRename);
            }
        }

        /// <summary>
        /// Deletes the file only after the user answers Yes. If the deletion fails, the error is
        /// shown and OnSnippetDeleted is not raised.
        /// </summary>
        private void OnDelete()
        {
            var res = this.Atlas.View.ShowMessage(
                string.Format("Are you sure you want to delete '{0}'?", this.SnippetNode.Title), "Confirm delete",
                System.Windows.MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if(res == MessageBoxResult.Yes)
            {
                try
                {
                    File.Delete(this.SnippetNode.File.FileName);
                    this.Events.OnSnippetDeleted();
                }
                catch (Exception e)
                {
                    this.Atlas.ShowErrorMessage("Failed to delete sinppet", e);
                }
            }
        }

        /// <summary>
        /// Copies the snippet file into the same folder under the first free name of the form
        /// "&lt;title&gt; - copy" or "&lt;title&gt; - copy N", then reports the new path.
        /// </summary>
        private void OnDuplicate()
        {
            try
            {
                string fromFileName = this.SnippetNode.File.FileName;

                string title = Path.GetFileNameWithoutExtension(fromFileName);
                string suffix = " - copy";
                int suffixCount = 1;

                // This strips an existing copy suffix so copies of copies don't stack. For
                // example, "Sales - copy 3" gives prefix "Sales" and count 3, while "Sales - copy"
                // gives prefix "Sales" with the count left at 1. The suffix group matches one or
                // more digits.
                Match m = Regex.Match(title, @"^(?<prefix>.+) - copy( (?<suffix>\d+))?$");

                if(m.Success)
                {
                    title = m.Groups["prefix"].Value;

                    if(m.Groups["suffix"].Success)
                    {
                        suffixCount = int.Parse(m.Groups["suffix"].Value);
                    }
                }

                // GetDirectoryName returns null for a root path; then nothing is copied and no
                // event is raised.
                string folderName = Path.GetDirectoryName(fromFileName);

                if(folderName != null)
                {
                    string extension = Path.GetExtension(fromFileName);
                    string newTitle = string.Format("{0}{1}", title, suffix);
                    string newFileName = string.Format("{0}{1}", newTitle, extension);
                    string toFileName = Path.Combine(folderName, newFileName);

                    // First tries "<title> - copy", then " - copy N" counting up from suffixCount.
                    // For "Sales" with "Sales - copy" taken, the next try is "Sales - copy 1". For
                    // "Sales - copy 3", the tries after the plain copy are 3, 4 and so on.
                    while(File.Exists(toFileName))
                    {
                        suffix = string.Format(" - copy {0}", suffixCount++);
                        newTitle = string.Format("{0}{1}", title, suffix);
                        newFileName = string.Format("{0}{1}", newTitle, extension);
                        toFileName = Path.Combine(folderName, newFileName);
                    }

                    // File.Copy does not overwrite, so if a file appears at the target after the
                    // existence check, it throws and the catch below reports it.
                    File.Copy(fromFileName, toFileName);

                    // The owning list rebuilds on this event and puts the new copy into rename
                    // mode.
                    this.Events.OnSnippetDuplicated(toFileName);
                }
            }
            catch(Exception e)
            {
                this.Atlas.ShowErrorMessage("Failed to duplicate snippet", e);
            }
        }

        /// <summary>
        /// When true, the view shows an editor for the name; BeginRenameCommand sets it and
        /// OnRename clears it.
        /// </summary>
        private bool _isInRename;
        public bool IsInRename
        {
            get
            {
                return this._isInRename;
            }
            set
            {
                Set(() => this.IsInRename, ref this._isInRename, value);
            }
        }

        /// <summary>
        /// A null or empty name does nothing and keeps rename mode on. Any other name ends rename
        /// mode before the file check, so a name clash also leaves rename mode. The extension is
        /// kept: "C:\S\Old.ext" renamed to "New" becomes "C:\S\New.ext".
        /// </summary>
        private void OnRename(string name)
        {
            try
            {
                if(!string.IsNullOrEmpty(name))
                {
                    this.IsInRename = false;

                    string fromFileName = this.SnippetNode.File.FileName;
                    string folderName = Path.GetDirectoryName(fromFileName);
                    string toFileName = Path.Combine(folderName, string.Format("{0}{1}", name, Path.GetExtension(fromFileName)));

                    // An existing target only shows an info message, and the file is left as it
                    // was.
                    if(File.Exists(toFileName))
                    {
                        this.Atlas.View.ShowInfoMessage(
                            string.Format("There's already a snippet named '{0}'", name));
                    }
                    else
                    {
                        File.Move(fromFileName, toFileName);
                        this.Events.OnSnippetRenamed();
                    }
                }
            }
            catch(Exception e)
            {
                this.Atlas.ShowErrorMessage("Failed to rename snippet", e);
            }
        }
    }
}
