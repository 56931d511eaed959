/*
 * Lists a workspace's snippets folder and its direct subfolders as DirNode items, with the folder
 * itself first. Each DirNode sends its delete and select commands back here through
 * IDirNodeCallback. Selecting passes the folder to ISnippetsDirectorySelectorCallback to show its
 * snippets. Creating a folder pushes a NewSnippetFolderViewModel page onto the callback's
 * Navigation. Delete, folder creation and Update all rebuild Directories from disk.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public class SnippetsDirectorySelectorViewModel : ViewModelBase, IDirNodeCallback, Panes.IUpdateListener, IHelpSource
    {
        public SnippetsDirectorySelectorViewModel(IAtlasController atlas, ISnippetsDirectorySelectorCallback callback, IWorkspace workspace)
        {
            this.Atlas = atlas;

            if (this.Atlas != null)
            {
                this.Help = HelpViewModel.CreateFeatureHelp(this.Atlas, HelpFeatureCodes.SnippetsManager.Folders);
            }

            this.Callback = callback;
            this.Workspace = workspace;

            this.BuildDirectories();
        }

        /// <summary>
        /// Directories is cleared and refilled only when the snippets folder exists. If the folder
        /// is missing, the current entries stay as they are; with no workspace, WorkspaceTitle is
        /// also left unset.
        /// </summary>
        private void BuildDirectories()
        {
            if(this.Workspace != null)
            {
                this.WorkspaceTitle = this.Workspace.Title;

                if(this.Workspace.SnippetsDirectory != null && this.Workspace.SnippetsDirectory.Exists)
                {
                    // Only direct subfolders are listed; deeper levels never appear.
                    List<DirNode> dirNodes = this.Workspace.SnippetsDirectory.GetDirectories().Select(dir => new DirNode(dir, dir.Name, this)).ToList();
                    // The snippets folder itself goes at index 0 and uses the workspace title as
                    // its name, so it reads as the top-level entry.
                    dirNodes.Insert(0, new DirNode(this.Workspace.SnippetsDirectory, this.Workspace.Title, this));

                    this.Directories.Clear();
                    this.Directories.AddRange(dirNodes);
                }
            }
        }

        public IAtlasController Atlas { get; set; }
        public ISnippetsDirectorySelectorCallback Callback { get; set; }

        public IWorkspace Workspace { get; set; }

        /// <summary>
        /// Builds an instance without controller, callback or workspace, holding three folder nodes
        /// with no directory. Their null callback disables DeleteCommand.
        /// </summary>
        public static SnippetsDirectorySelectorViewModel Sample
        {
            get
            {
                SnippetsDirectorySelectorViewModel vm = new SnippetsDirectorySelectorViewModel(null, null, null)
                {
                    WorkspaceTitle = "Production"
                };

                vm.Directories.AddRange(new[] { "Production", "Sales", "Marketing" }.Select(name => new DirNode(null, name, null)));

                return vm;
            }
        }

        private string _workspaceTitle;
        public string WorkspaceTitle
        {
            get
            {
                return _workspaceTitle;
            }
            set
            {
                Set(() => WorkspaceTitle, ref _workspaceTitle, value);
            }
        }

        private readonly ObservableCollection<DirNode> _directories = new ObservableCollection<DirNode>();
        public ObservableCollection<DirNode> Directories
        {
            get
            {
                return this._directories;
            }
        }

        public RelayCommand NewFolderCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Navigation is read once and captured, so the folder page's callback goes
                        // back on the same navigation that showed it.
                        Navigation navigation = this.Callback.Navigation;

                        NewSnippetFolderViewModel newSnippetFolderViewModel = new NewSnippetFolderViewModel(newTitle =>
                            {
                                try
                                {
                                    // A name that is empty or has any character
                                    // Path.GetInvalidFileNameChars reports is ignored without a
                                    // message, and the page stays open.
                                    if (!string.IsNullOrEmpty(newTitle)
                                        && Path.GetInvalidFileNameChars().All(c => newTitle.IndexOf(c) < 0))
                                    {
                                        this.Workspace.SnippetsDirectory.CreateSubdirectory(newTitle);

                                        // Going back comes before the rebuild; if
                                        // CreateSubdirectory throws, neither runs and the error is
                                        // shown.
                                        navigation.GoBack();
                                        this.BuildDirectories();
                                    }
                                }
                                catch (Exception e)
                                {
                                    this.Atlas.ShowErrorMessage("Failed to create new folder", e);
                                }
                            })
                        {
                            BackCommand = navigation.BackCommand
                        };

                        // Forward history is cleared before the push, so the new page becomes the
                        // last entry and is then made active.
                        navigation.ClearForwardHistory();
                        navigation.Push(newSnippetFolderViewModel);
                        navigation.SetActive(newSnippetFolderViewModel, true);
                    }
                    catch(Exception e)
                    {
                        this.Atlas.ShowErrorMessage("Unexpected error when creating a new folder", e);
                    }
                });
            }
        }

        public RelayCommand ImportCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        this.Callback.OnImportSnippet();
                    }
                    catch(Exception e)
                    {
                        this.Atlas.ShowErrorMessage("Unexpected error when importing a snippet.", e);
                    }
                });
            }
        }

        public HelpViewModel Help { get; set; }

        /// <summary>
        /// Deletes a folder and all its contents. It asks first only when the folder directly holds
        /// files.
        /// </summary>
        public void Delete(DirNode dirNode)
        {
            try
            {
                DirectoryInfo dirInfo = dirNode.Dir;

                if(dirInfo != null && dirInfo.Exists && !this.IsSnippetsRoot(dirInfo))
                {
                    // GetFiles counts only files directly in the folder. A folder that holds only
                    // subfolders is deleted recursively without a prompt, and the count in the
                    // prompt leaves out files in subfolders.
                    int fileCount = dirInfo.GetFiles().Length;
                    bool keepFolder = false;

                    if(fileCount > 0)
                    {
                        MessageBoxResult r = this.Atlas.View.ShowMessage(
                            string.Format("The directory '{0}' is not empty ({1} files). Delete?", dirNode.Name, fileCount), "Confirm delete",
                            System.Windows.MessageBoxButton.YesNo,
                            MessageBoxImage.Question);

                        // Only an explicit No keeps the folder; Yes continues to the recursive
                        // delete.
                        keepFolder = r == MessageBoxResult.No;
                    }

                    if(!keepFolder)
                    {
                        dirInfo.Delete(true);
                        this.BuildDirectories();
                    }
                }
            }
            catch(Exception e)
            {
                this.Atlas.ShowErrorMessage("Failed to delete directory", e);
            }
        }

        private bool IsSnippetsRoot(DirectoryInfo dirInfo)
        {
            if (this.Workspace == null || this.Workspace.SnippetsDirectory == null)
            {
                return false;
            }

            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            return string.Equals(
                dirInfo.FullName.TrimEnd(separators),
                this.Workspace.SnippetsDirectory.FullName.TrimEnd(separators),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hands the workspace and node to the outer callback; any failure is shown to the user.
        /// </summary>
        public void Select(DirNode dirNode)
        {
            try
            {
                this.Callback.ShowSnippetsFolder(this.Workspace, dirNode);
            }
            catch(Exception e)
            {
                this.Atlas.ShowErrorMessage("Unexpected error when selecting snippet folder.", e);
            }
        }

        /// <summary>
        /// Rebuilds the folder list from disk when the pane is told to update.
        /// </summary>
        public void Update()
        {
            this.BuildDirectories();
        }
    }

    /// <summary>
    /// One folder entry. Its commands call back into the IDirNodeCallback it was given. Errors are
    /// written to the event log, not shown to the user.
    /// </summary>
    public class DirNode : ViewModelBase
    {
        public DirNode(DirectoryInfo dir, string name, IDirNodeCallback callback)
        {
            this.Dir = dir;
            this.Name = name;
            this.Callback = callback;
        }

        public DirectoryInfo Dir { get; set; }
        public string Name { get; set; }
        public IDirNodeCallback Callback { get; set; }

        /// <summary>
        /// Can run only with a callback, so nodes built with a null callback show delete as
        /// disabled.
        /// </summary>
        public RelayCommand DeleteCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        this.Callback.Delete(this);
                    }
                    catch(Exception e)
                    {
                        // Logged only; the user sees no message for a failure at this level.
                        this.OnUnhandledException("Unexpected error when attempting to delete snippet directory.", e);
                    }
                }, () => this.Callback != null);
            }
        }

        private void OnUnhandledException(string message, Exception exception)
        {
            AtlasEventLog.Write(
                message,
                exception);
        }

        /// <summary>
        /// Has no can-execute check. With a null callback the call throws, and the exception is
        /// logged.
        /// </summary>
        public RelayCommand SelectCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        this.Callback.Select(this);
                    }
                    catch(Exception e)
                    {
                        this.OnUnhandledException("Unexpected error when attempting to select a snippet directory.", e);
                    }
                });
            }
        }
    }
}
