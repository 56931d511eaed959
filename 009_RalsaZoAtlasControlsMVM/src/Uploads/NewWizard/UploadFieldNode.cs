/*
 * Wraps one upload field, optionally built from an entity field, and exposes it to the view, along
 * with its field settings object held in Info. Every command hands the real work to the callback
 * or to the controller reached through it. Commands are built anew on each property read, so each
 * binding gets a fresh instance and its can-execute check reads the current state. Label renaming,
 * value clearing and named-cell references all act on Info, which LoadInfo can replace at any
 * time.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard
{
    public class UploadFieldNode : ViewModelBase, IEditField
    {
        private FieldVM _info;
        private bool _isActive;
        private bool _isEditing;
        private bool _isRenamingLabel;
        private bool _isSelected;

        public UploadFieldNode(EntityField entityField, IUploadFieldNodeCallback callback, FieldVM info)
        {
            EntityField = entityField;
            Callback = callback;
            if (EntityField != null)
            {
                Name = EntityField.GetName();
            }
            
            LoadInfo(info);
        }

        /// <summary>
        /// Leaves EntityField, Name and Info null, so the commands that use Info report an error or
        /// do nothing until LoadInfo is called.
        /// </summary>
        public UploadFieldNode(IUploadFieldNodeCallback callback)
        {
            Callback = callback;
        }

        private EntityField EntityField { get; set; }
        
        public IUploadFieldNodeCallback Callback { get; set; }

        public Entity MainTable { get; set; }

        public bool HasMainTable => MainTable != null;

        public string Name { get; set; }

        public bool IsAutoReport { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            // Raises the change on every assignment, even when the value is unchanged.
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public FieldVM Info
        {
            get { return _info; }
            private set { Set(() => Info, ref _info, value); }
        }

        #region Commands

        /// <summary>
        /// Only asks the callback to add or remove this node; IsSelected itself is not changed
        /// here.
        /// </summary>
        public RelayCommand ToggleCommand => new RelayCommand(() =>
        {
            if (IsSelected)
            {
               Callback.OnRemoveField(this);
            }
            else
            {
               Callback.OnAddField(this);
            }
        });


        public RelayCommand RemoveCommand => new RelayCommand(() =>
        {
            Callback.OnRemoveField(this);

        });
        

        /// <summary>
        /// Can execute only while MainTable is set.
        /// </summary>
        public RelayCommand BrowseMainTableCommand => new RelayCommand(() =>
        {
            Callback.OnBrowseMainTable(this);
        }, () => HasMainTable);

        

        public RelayCommand EditPropertiesCommand => new RelayCommand(() =>
        {
            Callback.OnEditProperties(this);

        });

        #endregion Commands

        #region IEditField

        

        public bool IsActive
        {
            get { return _isActive; }
            set { Set(() => IsActive, ref _isActive, value); }
        }

        #region Field name label handling / renaming

        public RelayCommand ToggleRenameCommand => new RelayCommand(() =>
        {
            IsRenamingLabel = true;
        });

        public bool IsRenamingLabel
        {
            get { return _isRenamingLabel; }
            set { Set(() => IsRenamingLabel, ref _isRenamingLabel, value); }
        }

        /// <summary>
        /// Does nothing when Info is null; otherwise passes the data source's connection name and
        /// the controller's column-label resolver to the shared label helper.
        /// </summary>
        public RelayCommand<string> RenameCommand => new RelayCommand<string>((customLabel) =>
        {
            if (Info != null)
            {
                string connection = Info.DataSource.ServerQueryVm.ConnectionName;
                NewQueryHelper.SetCustomLabel(Info, customLabel, connection, Callback.Atlas.ResolveColumnLabel);
            }
        });

        #endregion Field name label handling / renaming

        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }

        /// <summary>
        /// Drops the parent and child field links and blanks every value row; any failure, such as
        /// a null Info, is shown as an error message instead of being thrown.
        /// </summary>
        public RelayCommand ClearValuesCommand => new RelayCommand(() =>
        {
            try
            {
                Info.UploadProperties.ParentFieldVm = null;
                Info.UploadProperties.ChildFieldVm = null;
                foreach (UploadValueViewModel row in Info.UploadProperties.Values)
                {
                    row.Value = string.Empty;
                }
            }
            catch (Exception e)
            {
                Callback.Atlas.ShowErrorMessage("Unexpected error when clearing fieldVm's value", e);
            }
        });

        #region Name reference

        /// <summary>
        /// Recomputed on every read, so the list reflects the document's current names.
        /// </summary>
        public List<string> NamesInDocument => NamesInDoc();

        private List<string> NamesInDoc()
        {
            try
            {
                // Any failure while reading control names yields an empty list.
                return Callback.Atlas.Core.GetControlNames().ToList();
            }
            catch
            {
                return new List<string>();
            }
        }
        
        public RelayCommand<string> SetNameReferenceCommand => new RelayCommand<string>((name) =>
        {
            try
            {
                // Stores the name as a formula reference, so the name "Total" becomes "=Total".
                Info.UploadProperties.Value.Value = "=" + name;
            }
            catch (Exception ex)
            {
                Callback.Atlas.ShowErrorMessage("Failed to set name as reference", ex);
            }
        });
        
        #endregion Name reference

        #endregion IEditField

        public void LoadInfo(FieldVM fieldVm)
        {
            // Goes through Set so bindings to Info are refreshed when the settings object is
            // swapped.
            Info = fieldVm;
        }

        public override string ToString()
        {
            // For example, Name "Amount" gives "Amount (" followed by Info's own text and ")".
            return string.Format("{0} ({1})", Name, Info);
        }
    }
}
