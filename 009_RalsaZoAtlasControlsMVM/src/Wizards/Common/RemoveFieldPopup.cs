/*
 * Backs a prompt asking whether to remove an output field. It carries the field, a text naming
 * what uses it, and two actions supplied by the caller. The commands only invoke those actions, so
 * the popup itself never changes the field or closes anything; that work belongs to the caller's
 * delegates.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Common
{
    /// <summary>
    /// Remove column popup model
    /// </summary>
    public class RemoveFieldPopup : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveFieldPopup"/> class.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="usedBy">The used by title.</param>
        /// <param name="remove">Remove action.</param>
        /// <param name="cancel">Cancel action.</param>
        public RemoveFieldPopup(IOutputField field, string usedBy, Action remove, Action cancel)
        {
            // Values are stored as given without checks; a null action only fails when its command
            // is executed.
            this.Field = field;
            this.UsedBy = usedBy;
            this.Remove = remove;
            this.Cancel = cancel;
        }

        /// <summary>
        /// Gets or sets the field.
        /// </summary>
        /// <value>The field.</value>
        public IOutputField Field { get; set; }

        /// <summary>
        /// Gets or sets the used by.
        /// </summary>
        /// <value>The used by.</value>
        public string UsedBy { get; set; }

        /// <summary>
        /// Gets or sets the remove action.
        /// </summary>
        /// <value>The remove action.</value>
        public Action Remove { get; set; }
        
        /// <summary>
        /// Gets or sets the cancel action.
        /// </summary>
        /// <value>The cancel action.</value>
        public Action Cancel { get; set; }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public RelayCommand CancelCommand {
            get {

                // A new command is built on every read and has no CanExecute, so it is always
                // enabled. Cancel is looked up when the command runs, so replacing the action
                // later still takes effect.
                return new RelayCommand(() =>
                {
                    this.Cancel();
                });
            
            }
        }

        /// <summary>
        /// Gets the remove command.
        /// </summary>
        /// <value>The remove command.</value>
        public RelayCommand RemoveCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                   // Same pattern as CancelCommand: Remove is read at execution time and the popup
                   // does nothing else.
                   this.Remove();
                });
            }
        }
    }

}
