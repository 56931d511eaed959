/*
 * Mirrors the controller's workspace list and current workspace for binding. Setting
 * CurrentWorkspace writes the choice back to the controller and then calls the change callback.
 * Update pulls both the list and the current workspace from the controller without writing back,
 * and calls the callback only when the current workspace moved or the caller forces it.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using RalsaZo.Atlas.CommonClient;


namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class WorkspaceSessionViewModel : ViewModelBase, IUpdateListener
    {
        private IWorkspace _currentWorkspace;
        private Action WorkspaceChangedCallback { get; set; }
        private IAtlasController Atlas { get; set; }

        public WorkspaceSessionViewModel(IAtlasController atlas, Action workspaceChangedCallback)
        {
            WorkspaceChangedCallback = workspaceChangedCallback;
            this.Atlas = atlas;
            // With a null controller the list starts empty.
            if (this.Atlas != null)
            {
                this.Workspaces.AddRange(this.Atlas.Workspaces);
            }
        }

        public IWorkspace CurrentWorkspace
        {
            get => _currentWorkspace;
            set
            {
                // Only a real change is pushed to the controller and reported; assigning the same
                // workspace again does nothing.
                if (SetCurrentWorkspace(value))
                {
                    Atlas.CurrentWorkspace = value;

                    // Notify the callback of the change to the current workspace
                    if (WorkspaceChangedCallback !=null)
                        WorkspaceChangedCallback();
                }
            }
        }

        /// <summary>
        /// Updates the field and notifies the view without touching the controller, so Update can
        /// refresh from the controller without echoing the value back.
        /// </summary>
        private bool SetCurrentWorkspace(IWorkspace value)
        {
            return Set(() => CurrentWorkspace, ref _currentWorkspace, value);
        }

        private readonly ObservableCollection2<IWorkspace> _workspaces = new ObservableCollection2<IWorkspace>();
        public ObservableCollection2<IWorkspace> Workspaces => _workspaces;

        public void Update()
        {
            Update(false);
        }

        public void Update(bool isNotifyCallback)
        {
            // The list is cleared and refilled, and the callback runs, while collection events are
            // suspended; events resume only at the end.
            Workspaces.SuspendEvents();
            Workspaces.Clear();
            Workspaces.AddRange(Atlas.Workspaces);

            if (SetCurrentWorkspace(Atlas.CurrentWorkspace) || isNotifyCallback)
            {
                if (WorkspaceChangedCallback != null)
                    WorkspaceChangedCallback();
            }

            Workspaces.ResumeEvents();
        }
    }
}
