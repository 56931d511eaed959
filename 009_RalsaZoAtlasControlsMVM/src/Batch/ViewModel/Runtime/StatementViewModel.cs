/*
 * Represents one statement run as a node in a tree of statements, with its status, label,
 * expansion state and child nodes. A handler on the child collection keeps the Parent links. The
 * expand and collapse commands walk the subtree, and UpdateStatus refreshes the status snapshot of
 * this node and of all its descendants.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Common;
using RalsaZo.Atlas.Controls.MVM.Uploads.Result;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime
{
    public class StatementViewModel : ViewModelBase
    {
        public ObservableCollection<StatementViewModel> Statements { get; } = new();
        public int Depth { get; set; }

        private bool _isStatusExpanded;

        public bool IsStatusExpanded
        {
            get => _isStatusExpanded;
            set => Set(() => IsStatusExpanded, ref _isStatusExpanded, value);
        }

        /// <summary>
        /// Nodes start expanded.
        /// </summary>
        private bool _isTreeExpanded = true;

        public bool IsTreeExpanded
        {
            get => _isTreeExpanded;
            set => SetIsTreeExpanded(value);
        }

        /// <summary>
        /// Walks all descendants with an explicit stack instead of recursion; this node itself is
        /// not changed, so the commands set it first.
        /// </summary>
        private void SetTreeExpandedRecursively(bool isExpanded)
        {
            var stack = new System.Collections.Generic.Stack<StatementViewModel>(Statements);
            while (stack.Any())
            {
                var item = stack.Pop();
                item.SetIsTreeExpanded(isExpanded);
                foreach (var child in item.Statements)
                {
                    stack.Push(child);
                }
            }
        }

        public RelayCommand ExpandAllCommand => new(() =>
        {
            try
            {
                IsTreeExpanded = true;
                SetTreeExpandedRecursively(true);
            }
            catch (Exception e)
            {
                Runtime.Atlas.ShowErrorMessage("Unexpected error when expanding.", e);
            }
        });

        public RelayCommand CollapseAllCommand => new(() =>
        {
            try
            {
                IsTreeExpanded = false;
                SetTreeExpandedRecursively(false);
            }
            catch (Exception e)
            {
                Runtime.Atlas.ShowErrorMessage("Unexpected error when collapsing.", e);
            }
        });

        /// <summary>
        /// Returns Set's result, which is true only when the value changed and a change
        /// notification was raised.
        /// </summary>
        private bool SetIsTreeExpanded(bool isExpanded)
        {
            return Set(() => IsTreeExpanded, ref _isTreeExpanded, isExpanded);
        }

        public StatementViewModel(BatchRuntimeViewModel runtime,
            CommonStatementViewModel statementViewModel, StatementRun statementRun)
        {
            Common = statementViewModel;
            StatementRun = statementRun;
            Runtime = runtime;

            if (statementRun == null)
            {
                throw new NullReferenceException("statementRun cannot be null.");
            }

            // Status is a snapshot of GetStatus taken now; UpdateStatus replaces it to show later
            // changes.
            Status = new BatchStatusViewModel(statementRun.GetStatus());

            // Weak event subscription. On any change, removed items lose their parent and every
            // current child is pointed back at this node, so every item in Statements ends with
            // Parent set to this node.
            CollectionChangedEventManager.AddHandler(Statements, (_, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (var removed in e.OldItems)
                    {
                        if (removed is StatementViewModel itemToBeRemoved)
                        {
                            itemToBeRemoved.Parent = null;
                        }
                    }
                }

                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    foreach (var previous in _knownChildren)
                    {
                        if (!Statements.Contains(previous))
                        {
                            previous.Parent = null;
                        }
                    }
                }

                _knownChildren.Clear();
                _knownChildren.AddRange(Statements);

                foreach (var item in Statements)
                {
                    item.Parent = this;   
                }
            });
        }

        private readonly System.Collections.Generic.List<StatementViewModel> _knownChildren = new();

        private StatementViewModel _Parent;

        public StatementViewModel Parent
        {
            get => _Parent;
            set => Set(() => Parent, ref _Parent, value);
        }

        public BatchRuntimeViewModel Runtime { get; }

        private CommonStatementViewModel Common { get; }
        public StatementRun StatementRun { get; }

        private BatchStatusViewModel _status;

        public BatchStatusViewModel Status
        {
            get => _status;
            set => Set(() => Status, ref _status, value);
        }

        public string Label => Common.StatementName;
        public string Info => Common.ConfigDescription;

        /// <summary>
        /// Replaces the status object instead of changing it, so bindings get a change
        /// notification, then recurses depth-first through the children.
        /// </summary>
        public void UpdateStatus()
        {
            Status = new BatchStatusViewModel(StatementRun.GetStatus());
            foreach (var statement in Statements)
            {
                statement.UpdateStatus();
            }
        }

        public RelayCommand ShowMoreStatusCommand => new(() =>
        {
            // Hands this node to the runtime.
            Runtime.ShowMoreStatus(this);
        });
    }
}
