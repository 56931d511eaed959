/*
 * View model for one report column in the style inspector. It wraps an output field and exposes
 * the commands its row binds to. Editing properties goes to the callback, which receives the node
 * itself. Moving, grouping, reordering and toggling the lookup return column run through delegates
 * the owner assigns after construction, and each command stays disabled until its delegate is set
 * and allows this node. The lookup return location is picked from a document range and written
 * into the field's style properties.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using System;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors.Style
{
    public class ReportColumnNode : ViewModelBase, IEditOutputField
    {
        private bool _isEditing;

        public IReportColumnNodeCallback Callback { get; set; }

        public ReportColumnNode(IReportColumnNodeCallback callback)
        {
            Callback = callback;
        }

        public IOutputField Field { get; set; }

        public GalaSoft.MvvmLight.Command.RelayCommand EditPropertiesCommand
        {
            get
            {
                // Each read builds a new command that passes this node to the callback.
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    Callback.OnEditColumn(this);
                });
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }

        public GalaSoft.MvvmLight.Command.RelayCommand PickLookupReturnCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    try
                    {
                        var location = Callback.Atlas.Core.PickRange("Pick lookup return location", false);
                        // A null or empty result leaves the current location unchanged. Any
                        // failure during picking is shown as an error and does not propagate.
                        if (!string.IsNullOrEmpty(location))
                        {
                            Field.StyleProperties.LookupReturnLocation = location;
                        }
                    }
                    catch (Exception ex)
                    {
                        Callback.Atlas.ShowErrorMessage("Failed to pick lookup return location", ex);
                    }
                });
            }
        }

        public GalaSoft.MvvmLight.Command.RelayCommand MoveToGroupCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // The flag is true here and false in CopyToGroupCommand, which is how the
                    // owner tells a move from a copy.
                    GroupAction(this, true);
                }, () => GroupAction != null);
            }
        }

        public GalaSoft.MvvmLight.Command.RelayCommand CopyToGroupCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    GroupAction(this, false);
                }, () => GroupAction != null);
            }
        }

        /// <summary>
        /// Assigned by the owner. While it is null, both group commands are disabled.
        /// </summary>
        public System.Action<ReportColumnNode, bool> GroupAction { get; set; }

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

        public GalaSoft.MvvmLight.Command.RelayCommand ToggleLookupReturnColumnCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Enabled only when the delegate is set and its predicate agrees for this
                    // node. A null delegate counts as disabled.
                    ToggleLookupReturnColumn.Execute(this);
                }, () => ToggleLookupReturnColumn?.CanExecute(this) ?? false);
            }
        }

        public CommandAction<ReportColumnNode> MoveUp { get; set; }

        public CommandAction<ReportColumnNode> MoveDown { get; set; }

        public CommandAction<ReportColumnNode> ToggleLookupReturnColumn { get; set; }

        public override string ToString()
        {
            // Shows the label and the editing flag, for example "Amount (True)".
            return $"{Field.DisplayLabel} ({IsEditing})";
        }

        public void InvalidateViewBinding()
        {
            // An empty property name tells WPF bindings that every property changed, so every
            // binding on the row re-reads its value, including those that reach into Field.
            RaisePropertyChanged(string.Empty);
        }
    }
}
