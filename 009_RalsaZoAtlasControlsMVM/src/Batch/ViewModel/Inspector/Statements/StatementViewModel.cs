/*
 * Base view model for one step in a batch tree. Each step keeps its child steps in an observable
 * collection and points their ParentStatement back to itself. It forwards remove, edit, check and
 * error actions to the BatchInspectorViewModel in ParentHost. Subclasses supply the underlying
 * Statement, its common view model and a title, and Id is read from that Statement. ParentHost
 * must be set before any command runs or IsChecked changes, because those paths call into it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Data;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Common;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements
{
    [BatchStatementImpl(Description = "Need to extend for each Statement type")]
    public abstract class StatementViewModel : ViewModelBase, IStatement
    {
        /// <summary>
        /// Lock object registered with WPF collection synchronization in the constructor; WPF takes
        /// it when a binding reads Statements.
        /// </summary>
        readonly object _statementsLockObject = new object();

        private StatementViewModel _parentStatement;
        private StatementHighlight _Highlight;
        private bool _isChecked;
        private bool _isEditing;

        public abstract CommonStatementViewModel CommonStatement { get; }

        public ObservableCollection<StatementViewModel> Statements { get; } = new ObservableCollection<StatementViewModel>();


        protected StatementViewModel()
        {
            // Code that changes Statements from another thread must lock on this same object for
            // the synchronization to hold.
            BindingOperations.EnableCollectionSynchronization(Statements, _statementsLockObject);
            // The weak event manager keeps no strong reference from the collection to this
            // handler.
            CollectionChangedEventManager.AddHandler(Statements, OnStatementsCollectionChanged);
        }

        private void OnStatementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every child is re-parented on any change, not just the added items, so a Reset is
            // handled the same way; removed children keep their old ParentStatement.
            foreach (var item in Statements)
            {
                item.ParentStatement = this;
            }
        }




        public StatementViewModel ParentStatement
        {
            get
            {
                return _parentStatement;
            }
            set
            {
                // MVVM Light's Set raises PropertyChanged only when the new value differs from the
                // stored one.
                Set(() => ParentStatement, ref _parentStatement, value);
            }
        }

        public BatchInspectorViewModel ParentHost { get; set; }

        public abstract Statement Statement { get; }

        public string Id { get { return Statement.GetId(); } }

        public abstract string Title { get; }

        protected void HandleError(string message, params System.Exception[] exceptions)
        {
            ParentHost.Atlas.ShowErrorMessage(message, exceptions);
        }

        public RelayCommand RemoveCommand
        {
            get
            {
                // Each read of the property builds a new command. A failure during removal is
                // shown through the host instead of escaping to the UI.
                return new RelayCommand(() =>
                {
                    try
                    {
                        ParentHost.RemoveStatement(this);
                    }
                    catch (System.Exception e)
                    {
                        HandleError("Unexpected error when removing.", e);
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
                        ParentHost.EditStep(this);
                    }
                    catch (System.Exception e)
                    {
                        HandleError("Unexpected error when inspecting properties.", e);
                    }
                });
            }
        }


        public bool CanEdit { get; set; }


        public virtual RelayCommand CustomEditCommand
        {
            // The action is empty and CanExecute always returns false, so a bound control stays
            // disabled unless a subclass overrides this.
            get { return new RelayCommand(() => { }, () => { return false; }); }
        }

        public virtual string CustomEditToolTip
        {
            get { return string.Empty; }
        }
        public void InvalidateBinding()
        {
            // An empty property name tells WPF bindings that every property of this object
            // changed.
            RaisePropertyChanged(string.Empty);
        }

        public StatementHighlight Highlight
        {
            get { return _Highlight; }
            set { Set(() => Highlight, ref _Highlight, value); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // The host is told only on a real change, because Set returns false when the value
                // is equal.
                if (Set(() => IsChecked, ref _isChecked, value))
                {
                    ParentHost.OnIsCheckedChanged();
                }
            }
        }

        public void InvalidateIsChecked()
        {
            // Raises the notification without changing the value or calling the host, so bound
            // views re-read IsChecked.
            RaisePropertyChanged(() => IsChecked);
        }

        /// <summary>
        /// Getter-only auto-property, so it is false unless a subclass overrides it.
        /// </summary>
        public virtual bool IsNestingAllowed { get; }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }

        /// <summary>
        /// Explicit implementation exposes the child view models as IStatement to code that walks
        /// the tree through the interface.
        /// </summary>
        IEnumerable<IStatement> IStatement.GetStatements()
        {
            return Statements;
        }
    }
}
