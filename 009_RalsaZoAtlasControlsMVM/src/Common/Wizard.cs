/*
 * Drives a step-by-step wizard. Items holds the ordered steps and Active is the step on show.
 * NextItemCommand and PreviousItemCommand move Active one position along Items, and going back
 * from the first step falls through to ParentBackCommand. Changing Active updates the new step's
 * content through IUpdateListener, then raises a notification for every property; that is how the
 * computed Title, NextCommand and BackCommand reach the view. WizardItem is one step, holding its
 * content, its own commands, a next label and an enabled flag.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using static System.Linq.Enumerable;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    // Controller/Model for a WizardControl
    public class Wizard : ViewModelBase, IUpdateListener
    {
        #region Items
        public ObservableCollection<WizardItem> Items => _items;
        private readonly ObservableCollection<WizardItem> _items = new ObservableCollection<WizardItem>();

        /// <summary>
        /// Removes every step after the given one, and does nothing if the item is null, absent or
        /// already last. For Items A, B, C, D and item B, itemIndex is 2, so C and D are removed.
        /// </summary>
        public void PopAfterItem(WizardItem item)
        {
            if (item != null && Items.Contains(item) &&  Items.LastOrDefault() != item)
            {
                int itemIndex = Items.IndexOf(item) + 1;
                // ToArray takes a snapshot first, because removing from the ObservableCollection
                // while enumerating it would throw.
                foreach (var old in Items.Skip(itemIndex).ToArray())
                {
                    Items.Remove(old);
                }
            }
        }
        #endregion

        #region Active View
        private WizardItem _active;
        public WizardItem Active
        {
            get { return _active; }
            set
            {
                SetActive(value, true);
            }
        }

        /// <summary>
        /// These read through to the active step's commands and are null when no step is active.
        /// The view only sees a new value because SetActive notifies all properties.
        /// </summary>
        public RelayCommand NextCommand => Active?.NextCommand;
        public RelayCommand BackCommand => Active?.BackCommand;

        /// <summary>
        /// A new RelayCommand is built on each read. On the first step the command hands over to
        /// ParentBackCommand, and CanExecute is true there only when that command exists and can
        /// run.
        /// </summary>
        public RelayCommand PreviousItemCommand =>
            new RelayCommand
            (
                () =>
                {
                    if (Items.FirstOrDefault() != Active)
                    {
                        Active = Items[Items.IndexOf(Active) - 1];
                    }
                    else
                    {
                        ParentBackCommand?.Execute(null);
                    }
                },
                () =>
                    Items.FirstOrDefault() != Active || ParentBackCommand!= null && ParentBackCommand.CanExecute(null)
            );

        public string Title => Active == null ? string.Empty : Active.Title;

        /// <summary>
        /// Can run only while Active is not the last item, so the index plus one stays inside
        /// Items.
        /// </summary>
        public RelayCommand NextItemCommand =>
            new RelayCommand
            (
                () =>
                {
                    Active = Items[Items.IndexOf(Active) + 1];
                },
                () =>
                    Items.LastOrDefault() != Active
            );


        /// <summary>
        /// Set returns true only when the step actually changes, so reselecting the same step
        /// neither updates content nor notifies. An empty property name tells WPF bindings that
        /// every property changed.
        /// </summary>
        public void SetActive(WizardItem wizardItem, bool isUpdate)
        {
            if (Set(() => Active, ref _active, wizardItem))
            {
                if (isUpdate)
                    Update();

                RaisePropertyChanged("");
            }
        }

        /// <summary>
        /// Update this Wizard (and its inner content, if it is an IUpdateListener)
        /// </summary>
        public void Update()
        {
            if (Active != null)
            {
                Active.Update();
            }
        }

        /// <summary>
        /// Checks CanExecute first, so calling NextItem on the last step does nothing instead of
        /// indexing past the end.
        /// </summary>
        public void NextItem()
        {
            if(NextItemCommand.CanExecute(null))
                NextItemCommand.Execute(null);
        }
        #endregion

        private int _numSteps = 0;

        public int NumSteps
        {
            get { return _numSteps; }
            set { Set(() => NumSteps, ref _numSteps, value); }
        }

        /// <summary>
        /// With no active step, PopAfterItem ignores the null and nothing is removed.
        /// </summary>
        public void ClearForwardHistory()
        {
            PopAfterItem(Active);
        }

        public RelayCommand ParentBackCommand { get; set; }
    }

    public class WizardItem : ViewModelBase, IUpdateListener
    {
        public string Title { get; set; }

        private object _Content;
        public object Content
        {
            get { return _Content; }
            set
            {
                // OnContentChanged runs only when Set reports a different value, so subclasses
                // react once per new content.
                if (Set(() => Content, ref _Content, value))
                {
                    OnContentChanged();
                }
            }
        }

        protected virtual
            void OnContentChanged()
        { }

        public RelayCommand NextCommand { get; set; }

        public RelayCommand BackCommand { get; set; }


        public Wizard Wizard { get; set; }

        private string _nextLabel = AtlasLabel.Instance.Next;

        public WizardItem(Wizard wizard)
        {
            Wizard = wizard;
        }

        public WizardItem()
        {
        }

        public WizardNextCommandType NextCommandType { get; set; }

        public string NextLabel
        {
            get { return _nextLabel; }
            set
            {
                Set(() => NextLabel, ref _nextLabel, value);
            }
        }

        /// <summary>
        /// Update the content contained by this WizardItem, whatever that may contain
        /// </summary>
        public virtual void Update()
        {
            (Content as IUpdateListener)?.Update();
        }


        private bool _IsEnabled = true;
        public bool IsEnabled { get { return _IsEnabled; } set { Set(() => IsEnabled, ref _IsEnabled, value); } }
    }

    public class NullWizardItem : WizardItem
    {
        /// <summary>
        /// A placeholder step that starts disabled, with no wizard, content or commands.
        /// </summary>
        public NullWizardItem()
        {
            this.IsEnabled = false;
        }
    }
}
