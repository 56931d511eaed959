/*
 * Assembles the editor nodes that wizards and inspectors show for a query's output fields, filters
 * and upload fields. FieldEditorsBuilder decides which editors a node gets and which tab opens
 * first. The field and filter builders turn a data source and field name into an editor node,
 * reusing the data source's existing view model or creating one from the controller's entity
 * metadata. The shared base class does that metadata lookup and yields null, not an error, when
 * the entity or field is unknown. Callers create the field, filter and style builders once and
 * pass them into each build call.
 */
using System;
using G = RalsaZo.Atlas.Common;
using P = RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.CompositeField;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Uploads;
using RalsaZo.Atlas.Controls.MVM.Common;
namespace RalsaZo.Atlas.Controls.MVM.FieldEditors
{
    public class FieldEditorsBuilder
    {
        public FieldEditorsBuilder(IAtlasController atlas)
        {
            this.Atlas = atlas;
        }

        /// <summary>
        /// Only FieldVM outputs get field and filter editors; any other output field gets a node
        /// with just its style editor. The style tab is added only when the style builder returns
        /// an editor, and the field editor is created with add/remove disabled.
        /// </summary>
        public CompositeFieldNode BuildForInspectorData(ClientQueryVM queryVm, IOutputField outputField, EditFieldStyleEditorBuilder styleEditorBuilder, EditFieldEditorBuilder fieldEditorBuilder, EditFilterEditorBuilder filterEditorBuilder)
        {
            if (outputField is FieldVM fieldVm)
            {
                var dataSource = fieldVm.DataSource; 
                var fieldName = fieldVm.Name; 
                var displayLabel = fieldVm.DisplayLabel; 

                var editField = fieldEditorBuilder.CreateEditor(
                    dataSource,
                    fieldName,
                    false);
                var editFilter = filterEditorBuilder.CreateEditor(
                    dataSource,
                    fieldName); 
                var editStyle = styleEditorBuilder.CreateEditor(
                    dataSource.GetField(fieldName));
                var compositeField = editStyle == null
                    ? new CompositeFieldNode(
                        label: displayLabel,
                        items: new EditFieldNodeBase[] { editField, editFilter })
                    : new CompositeFieldNode(
                        label: displayLabel,
                        items: new EditFieldNodeBase[] { editField, editFilter, editStyle });
                // Tab 0 opens the field editor first, since this node was opened from a data
                // field.
                compositeField.ActiveTabIndex = 0;
                return compositeField;
            }
            else
            {
                var style = styleEditorBuilder.CreateEditor(outputField); 
                return new CompositeFieldNode(
                    label: outputField.DisplayLabel,
                    items: new EditFieldNodeBase[] { style });
            }
        }

        /// <summary>
        /// Builds the same field, filter and optional style tabs as for a data field, using the
        /// filter's data source, name and label; filter must not be null.
        /// </summary>
        public CompositeFieldNode BuildForInspectorFilter(ClientQueryVM queryVm, NewFilter filter, EditFieldStyleEditorBuilder styleEditorBuilder, EditFieldEditorBuilder fieldEditorBuilder, EditFilterEditorBuilder filterEditorBuilder)
        {
            var dataSource = filter.DataSource; 
            var fieldName = filter.Name;
            var displayLabel = filter.Label; 

            var editField = fieldEditorBuilder.CreateEditor(
                    dataSource,
                    fieldName,
                    false);
            var editFilter = filterEditorBuilder.CreateEditor(
                dataSource,
                fieldName); 
            var editStyle = styleEditorBuilder.CreateEditor(
                dataSource.GetField(fieldName));
            var compositeField = editStyle == null
                ? new CompositeFieldNode(
                    label: displayLabel,
                    items: new EditFieldNodeBase[] { editField, editFilter })
                : new CompositeFieldNode(
                    label: displayLabel,
                    items: new EditFieldNodeBase[] { editField, editFilter, editStyle });
            // Tab 1 opens the filter editor first, since this node was opened for a filter.
            compositeField.ActiveTabIndex = 1;
            return compositeField;
        }

        /// <summary>
        /// Returns null for a null field. In the wizard, the field editor allows add/remove and no
        /// style tab is built.
        /// </summary>
        public CompositeFieldNode BuildForWizardField(FieldVM fieldVm, EditFieldEditorBuilder fieldEditorBuilder, EditFilterEditorBuilder filterEditorBuilder)
        {
            CompositeFieldNode compositeFieldVm = null;
            if (fieldVm != null)
            {
                var dataSource = fieldVm.DataSource;
                var fieldName = fieldVm.Name;
                var displayLabel = fieldVm.DisplayLabel;

                var editField = fieldEditorBuilder.CreateEditor(dataSource, fieldName, true);
                var editFilter = filterEditorBuilder.CreateEditor(dataSource, fieldName);
                compositeFieldVm = new CompositeFieldNode(
                    label: displayLabel,
                    items: new EditFieldNodeBase[] { editField, editFilter });
                compositeFieldVm.ActiveTabIndex = 0;
            }
            return compositeFieldVm;
        }

        public CompositeFieldNode BuildForWizardFilter(ServerQueryVM serverQueryVm, NewFilter filter, EditFieldEditorBuilder fieldEditorBuilder, EditFilterEditorBuilder filterEditorBuilder)
        {
            CompositeFieldNode compositeFieldVm = null;
            if (filter != null)
            {
                var dataSource = filter.DataSource;
                var fieldName = filter.Name;
                var displayLabel = filter.Label;

                // Add/remove is allowed only when a server query view model is given and its type
                // is not Table; a null serverQueryVm disables it.
                var editField = fieldEditorBuilder.CreateEditor(dataSource, fieldName, serverQueryVm != null && serverQueryVm.Type != QueryPresentationType.Table);
                var editFilter = filterEditorBuilder.CreateEditor(dataSource, fieldName);
                compositeFieldVm = new CompositeFieldNode(
                    label: displayLabel,
                    items: new EditFieldNodeBase[] { editField, editFilter });
                compositeFieldVm.ActiveTabIndex = 1;
            }
            return compositeFieldVm;
        }

        /// <summary>
        /// Returns null when the filter or the builder is null.
        /// </summary>
        public EditFilterNode BuildForUploadWizardFilter(NewFilter filter, EditFilterEditorBuilder filterEditorBuilder)
        {
            EditFilterNode editFilterNode = null;
            if (filter != null)
            {
                var dataSource = filter.DataSource;
                var fieldName = filter.Name;
                if (filterEditorBuilder != null)
                {
                    editFilterNode = filterEditorBuilder.CreateEditor(dataSource, fieldName);
                    // Overrides the CanAddRemove = true that CreateEditor sets, so upload filters
                    // cannot be added or removed from this node.
                    editFilterNode.CanAddRemove = false;
                }
            }
            return editFilterNode;
        }

        /// <summary>
        /// Returns null for a null filter; unlike the wizard variant, filterEditorBuilder must be
        /// non-null whenever filter is set.
        /// </summary>
        public EditFilterNode BuildForUploadInspectorFilter(NewFilter filter, EditFilterEditorBuilder filterEditorBuilder)
        {
            EditFilterNode editFilterNode = null;
            if (filter != null)
            {
                var dataSource = filter.DataSource;
                var fieldName = filter.Name;
                editFilterNode = filterEditorBuilder.CreateEditor(dataSource, fieldName);
                editFilterNode.CanAddRemove = false;
            }
            return editFilterNode;
        }

        /// <summary>
        /// Wizard and inspector get the same upload field node; this entry only forwards its
        /// arguments.
        /// </summary>
        public EditUploadFieldNode BuildForUploadWizardField(NewUploadQuery uploadQuery, UploadQueryTemplate uploadTemplate, FieldVM fieldVm, PickValueDelegate pickAction, Action<ShowDialogParameter> showPopupAction, Navigation navigation)
        {
            return BuildForUploadInspectorField(uploadQuery, uploadTemplate, fieldVm, pickAction, showPopupAction, navigation);
        }

        public EditUploadFieldNode BuildForUploadInspectorField(NewUploadQuery uploadQuery, UploadQueryTemplate uploadTemplate, FieldVM fieldVm, PickValueDelegate pickAction, Action<ShowDialogParameter> showPopupAction, Navigation navigation)
        {
            var editorField = new EditUploadFieldNode(uploadQuery, uploadTemplate, this.Atlas, fieldVm, pickAction, showPopupAction, navigation);
            return editorField;
        }

        public IAtlasController Atlas { get; }
    }
     

    public abstract class EditorBuilderBase
    {
        /// <summary>
        /// Returns null when the controller has no entity for the connection and table, or the
        /// entity has no field of that name. The null-conditional skips TryGetValue for a missing
        /// entity, and the discard drops its bool result because a null entityField already signals
        /// failure.
        /// </summary>
        protected P.EntityField TryGetEntityField(IAtlasController atlas, string connectionName, string tableName, string fieldName)
        {
            var entity = atlas.EntityByName(connectionName, tableName);
            P.EntityField entityField = null;
            _ = entity?.Fields.TryGetValue(fieldName, out entityField); 
            return entityField;
        }
    }

    public class EditFilterEditorBuilder : EditorBuilderBase
    {
        public EditFilterEditorBuilder(
            IAtlasController atlas,
            IEditFilterNodeCallback editFilterCallback,
            IEditFilterNodeOperations editFilterOperations)
        {
            this.Atlas = atlas;
            this.EditFilterCallback = editFilterCallback;
            this.EditFilterOperations = editFilterOperations;
        }

        /// <summary>
        /// CanSplitFilters is copied from this builder when the node is made. IsFieldExists is a
        /// delegate that asks the data source again each time it is called, so it reflects filters
        /// added or removed later.
        /// </summary>
        public EditFilterNode CreateEditor(
            NewDataSource fieldDataSource,
            string fieldName)
        {
            var editFilter = GetFilter(fieldDataSource, fieldName);
            return new EditFilterNode(this.Atlas, editFilter, this.EditFilterCallback, this.EditFilterOperations)
            {
                CanSplitFilters = this.CanSplitFilters,
                IsFieldExists = () => fieldDataSource.GetFilter(fieldName) != null,
                CanAddRemove = true
            };
        }

        /// <summary>
        /// Returns the data source's own filter when it has one. Otherwise a connection name is
        /// required, and a new NewFilter is built from the entity field metadata; if no metadata is
        /// found, the filter is marked IsMissing and given the requested name.
        /// </summary>
        private NewFilter GetFilter(NewDataSource dataSource, string name)
        {
            var filterVm = dataSource.GetFilter(name);
            if (filterVm == null)
            {
                if (string.IsNullOrEmpty(dataSource.ServerQueryVm?.ConnectionName))
                {
                    // Thrown only when a new filter has to be built, because the metadata lookup
                    // needs a connection name.
                    throw new Exception($"Failed to retrieve connection name for table '{dataSource.Name}'");
                }
                var connectionName = dataSource.ServerQueryVm.ConnectionName;

                var entityField = this.TryGetEntityField(this.Atlas, connectionName, dataSource.Name, name);
                filterVm = new NewFilter(dataSource, entityField);
                filterVm.IsMissing = entityField == null;
                if (filterVm.IsMissing)
                {
                    filterVm.Name = name;
                }
            }
            return filterVm;
        }

        /// <summary>
        /// Read each time an editor is created; changing it later does not alter editors already
        /// made.
        /// </summary>
        public bool CanSplitFilters { get; set; }
        private IAtlasController Atlas { get; }
        private IEditFilterNodeCallback EditFilterCallback { get; }
        private IEditFilterNodeOperations EditFilterOperations { get; }
    }

    public class EditFieldEditorBuilder : EditorBuilderBase
    {
        public EditFieldEditorBuilder(
            IAtlasController atlas,
            IEditFieldNodeCallback editFieldCallback,
            IEditFieldNodeOperations editFieldOperations)
        {
            this.Atlas = atlas;
            this.EditFieldCallback = editFieldCallback;
            this.EditFieldOperations = editFieldOperations;
        }

        /// <summary>
        /// canAddRemove is set by the caller, and IsFieldExists runs GetField on the data source
        /// again each time it is called.
        /// </summary>
        public EditFieldNode CreateEditor(
            NewDataSource fieldDataSource,
            string fieldName,
            bool canAddRemove)
        {
            var field = GetField(fieldDataSource, fieldName);
            return new EditFieldNode(this.Atlas, field, this.EditFieldCallback, this.EditFieldOperations)
            {
                IsFieldExists = () => fieldDataSource.GetField(fieldName) != null,
                CanAddRemove = canAddRemove
            };
        }

        /// <summary>
        /// Works like GetFilter for fields: returns the existing FieldVM, or else one built from
        /// entity metadata, which is marked IsMissing and given the requested name when no metadata
        /// exists.
        /// </summary>
        private FieldVM GetField(
            NewDataSource dataSource,
            string name)
        {
            var field = dataSource.GetField(name);
            if (field == null)
            {
                if (string.IsNullOrEmpty(dataSource.ServerQueryVm?.ConnectionName))
                {
                    throw new Exception($"Failed to retrieve connection name for table '{dataSource.Name}'");
                }
                var connectionName = dataSource.ServerQueryVm.ConnectionName;

                var entityField = this.TryGetEntityField(this.Atlas, connectionName, dataSource.Name, name);
                field = new FieldVM(dataSource, entityField);
                field.IsMissing = entityField == null;
                if (field.IsMissing)
                {
                    field.Name = name;
                }
            }
            return field;
        }

        private IAtlasController Atlas { get; }
        private IEditFieldNodeCallback EditFieldCallback { get; }
        private IEditFieldNodeOperations EditFieldOperations { get; }
    }
}
