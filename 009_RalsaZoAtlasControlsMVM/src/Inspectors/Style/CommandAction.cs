/*
 * CommandAction pairs an action with a predicate, so a list owner can give each node the logic for
 * moving it, and the node wraps the pair in commands that pass the node itself. ReportGroupNode is
 * the group counterpart of ReportColumnNode: its field is the group's column, and ungrouping and
 * reordering are delegates set by the owner. Each command stays disabled until its delegate is
 * assigned.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using System;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors.Style
{
    public class CommandAction<T>
    {
        public Action<T> Execute { get; set; }

        /// <summary>
        /// Receives the node itself, so each node can be enabled or disabled separately before
        /// Execute runs.
        /// </summary>
        public Func<T, bool> CanExecute { get; set; }

        public CommandAction( Action<T> execute, Func<T,bool> canExecute)
        {
            Execute = execute;
            CanExecute = canExecute;
        }
    }
}

namespace RalsaZo.Atlas.Controls.MVM.Inspectors.Style
{
    public class ReportGroupNode : ViewModelBase, IEditOutputField
    {
        private bool _isEditing;

        public ReportGroupNode(NewReportGroup group, IReportGroupNodeCallback callback)
        {
            Group = group;
            Callback = callback;
        }

        public NewReportGroup Group { get; set; }

        public IReportGroupNodeCallback Callback { get; set; }

        public GalaSoft.MvvmLight.Command.RelayCommand EditPropertiesCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    Callback.OnEditGroup(this);
                });
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }

        /// <summary>
        /// Reads Group.Column on every access, so the node always shows the group's current column.
        /// </summary>
        public RalsaZo.Atlas.Controls.MVM.Wizards.Query.IOutputField Field
        { get => Group.Column; }

        public GalaSoft.MvvmLight.Command.RelayCommand UngroupCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Passes this node to the owner's ungroup delegate. The command is disabled
                    // while no delegate is set.
                    UngroupAction(this);
                }, () => UngroupAction != null);
            }
        }

        public System.Action<ReportGroupNode> UngroupAction { get; set; }

        public GalaSoft.MvvmLight.Command.RelayCommand MoveUpCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    MoveUp.Execute(this);
                }, () => MoveUp != null && MoveUp.CanExecute(this));
            }
        }

        public GalaSoft.MvvmLight.Command.RelayCommand MoveDownCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    MoveDown.Execute(this);
                }, () => MoveDown != null && MoveDown.CanExecute(this));
            }
        }

        public CommandAction<ReportGroupNode> MoveUp { get; set; }

        public CommandAction<ReportGroupNode> MoveDown { get; set; }

        public override string ToString()
        {
            // Same format as ReportColumnNode, using the label of the group's column.
            return $"{Group.Column.DisplayLabel} ({IsEditing})";
        }
    }
}
