/*
 * Lets a user step through a fixed list of fields and edit one at a time. Each field keeps its
 * label, type and rename state in its own view model. Choosing an active field takes every field
 * of the list out of edit mode and puts the new one in it, so at most one listed field is being
 * edited. The next and previous commands move the active field through the list in the order given
 * at construction.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors.Cache
{
    public class EditFieldViewModel : ViewModelBase
    {
        private FieldViewModel _activeField;

        /// <summary>
        /// The fields are copied once, so later changes to the source sequence are not seen. The
        /// active field is set through the property so its edit flag is turned on.
        /// </summary>
        public EditFieldViewModel(IEnumerable<FieldViewModel> fields, FieldViewModel active)
        {
            Fields = fields.ToList();
            ActiveField = active;
        }

        private List<FieldViewModel> Fields { get; set; }

        public FieldViewModel ActiveField
        {
            get
            {
                return _activeField;
            }
            set
            {
                // Runs only when the value actually changes. A null value leaves no field in edit
                // mode.
                if (Set(() => ActiveField, ref _activeField, value))
                {
                    foreach (var field in Fields)
                    {
                        field.IsEditing = false;
                    }
                    if (value != null)
                    {
                        value.IsEditing = true;
                    }
                }
            }
        }

        /// <summary>
        /// The sample has an empty field list, so both Next and Previous are disabled.
        /// </summary>
        public static EditFieldViewModel Sample
        {
            get { return new EditFieldViewModel(new List<FieldViewModel>(), new FieldViewModel(null, null) { Name = "AccountNum", Label = "Customer account", Type = "String" }); }
        }

        /// <summary>
        /// Enabled only when the active field is in the list and is not the last one, so index + 1
        /// stays in range. With three fields and the second active, Next makes the third active and
        /// is then disabled. An empty list disables it.
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        var index = Fields.IndexOf(ActiveField);
                        index++;
                        ActiveField = Fields[index];
                    }, () => Fields.LastOrDefault() != ActiveField && Fields.Contains(ActiveField));
            }
        }

        /// <summary>
        /// Mirrors NextCommand and is disabled on the first field.
        /// </summary>
        public RelayCommand PreviousCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    var index = Fields.IndexOf(ActiveField);
                    index--;
                    ActiveField = Fields[index];
                }, () => Fields.FirstOrDefault() != ActiveField && Fields.Contains(ActiveField));
            }
        }
    }

    public class FieldViewModel : ViewModelBase
    {
        private string _label;
        private string _type;
        public FieldViewModel(IAtlasController atlas, Action<FieldViewModel> editCallback)
        {
            this.Atlas = atlas;
            this.EditCallback = editCallback;
        }

        public IAtlasController Atlas { get; set; }
        public Action<FieldViewModel> EditCallback { get; set; }
        public string Name { get; set; }

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                Set(() => Label, ref _label, value);
            }
        }

        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                Set(() => Type, ref _type, value);
            }
        }

        /// <summary>
        /// The type names offered for a field's Type.
        /// </summary>
        public static string[] FieldTypes
        {
            get
            {
                return new[] { "String", "Integer", "Int64", "Real", "Date", "DateTime", "Time" };
            }
        }

        /// <summary>
        /// Hands this field to the callback given at construction.
        /// </summary>
        public RelayCommand EditCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    EditCallback(this);
                });
            }
        }

        private bool _isEditing;
        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }

        /// <summary>
        /// An empty or null label puts the field's Name back as its label. For example, clearing
        /// the label of a field named AccountNum gives the label AccountNum.
        /// </summary>
        public RelayCommand<String> RenameCommand
        {
            get
            {
                return new RelayCommand<string>(label =>
                {
                    if (string.IsNullOrEmpty(label))
                    {
                        label = this.Name;
                    }
                    this.Label = label;
                });
            }
        }

        private bool _isRenamingLabel;
        public bool IsRenamingLabel
        {
            get { return _isRenamingLabel; }
            set { Set(() => IsRenamingLabel, ref _isRenamingLabel, value); }
        }


        /// <summary>
        /// Only sets the renaming flag; RenameCommand applies the new label.
        /// </summary>
        public RelayCommand BeginRenameCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        this.IsRenamingLabel = true;
                    });
            }
        }
    }
}
