/*
 * Configures how the selected fields of one server query are uploaded back into the data. It reads
 * and writes the query's SelectedFields and their UploadProperties directly instead of keeping its
 * own copy. The column count flows from NumColumns into every multi-column field, and value-type
 * changes go through SetFieldValueType so the count and type stay consistent. ConfigureUploadField
 * locks or unlocks field options from the upload type and the unique and company flags. MoveField
 * reorders the selection and then rewrites each data source's Fields to match, while parent fields
 * are built through a caller-supplied callback and cached per data source key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    #region Upload Query Template

    public class UploadQueryTemplate : ViewModelBase
    {
        #region Fields

        private ServerQueryVM _serverQueryVm;
        private int _numColumns = 1;
        /// <summary>
        /// Cache of parent fields keyed by data source Key, filled by GetParentFields so the
        /// creation callback runs once per parent data source for the life of this template.
        /// </summary>
        private readonly Dictionary<string, List<FieldVM>> ParentFieldsByDataSourceKey = new Dictionary<string, List<FieldVM>>();
        private UploadQueryTemplate _parentTemplate;
        private FieldVM _autoIncrementDateColumn;

        #endregion

        #region Constructor

        public UploadQueryTemplate(ServerQueryVM serverQueryVm)
        {
            ServerQueryVm = serverQueryVm;
        }

        #endregion

        #region Properties

        public UploadQueryType UploadType { get; set; }

        /// <summary>
        /// Values of zero or less are ignored. A valid value is stored and then pushed to every
        /// selected field whose value type is MultiColumns; for example, setting 3 gives each such
        /// field three columns while Value fields keep theirs.
        /// </summary>
        public int NumColumns
        {
            get => _numColumns;
            set
            {
                if (value > 0)
                {
                    SetNumColumns(value);

                    foreach (var field in ServerQueryVm.SelectedFields)
                    {
                        if (field.UploadProperties.ValueType == UploadValueType.MultiColumns)
                        {
                            field.UploadProperties.SetMultiColumns(value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the count and raises change notification without touching the fields, unlike the
        /// NumColumns setter.
        /// </summary>
        public void SetNumColumns(int value)
        {
            Set(() => NumColumns, ref _numColumns, value);
        }

        public ServerQueryVM ServerQueryVm
        {
            get => _serverQueryVm;
            set => Set(() => ServerQueryVm, ref _serverQueryVm, value);
        }

        public UploadQueryTemplate ParentTemplate
        {
            get => _parentTemplate;
            set => Set(() => ParentTemplate, ref _parentTemplate, value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The parent is the upload field's own parent data source, or, when it has none and a
        /// parent template exists, that template's primary data source; with neither, an empty list
        /// is returned.
        /// </summary>
        public IEnumerable<FieldVM> GetParentFields(Func<NewDataSource, List<FieldVM>> createFieldsCallback, FieldVM uploadFieldVm)
        {
            var parentDataSource = uploadFieldVm.DataSource.ParentDataSource;
            if (parentDataSource == null)
            {
                //When parent template is not null, that's when the upload field is a new screen field, and parent field is the parent ds field
                if (ParentTemplate != null)
                {
                    //Get the parent ds field from the parent screen
                    parentDataSource = ParentTemplate.ServerQueryVm.PrimaryDataSource;
                }
            }

            if (parentDataSource != null)
            {
                //Get the parent datasource field
                ParentFieldsByDataSourceKey.TryGetValue(parentDataSource.Key, out var fields);
                if (fields == null)
                {
                    //Cache the parent ds fields for performance
                    fields = createFieldsCallback(parentDataSource);
                    ParentFieldsByDataSourceKey[parentDataSource.Key] = fields;
                }
                // Fields already on the parent data source come first, matched by name in that
                // data source's order, then the remaining created fields in creation order; for
                // example, created [A, B, C] with parent Fields [C, A] gives [C, A, B].
                var existing = parentDataSource.Fields
                    .Select(f => fields.FirstOrDefault(item => item.Name.Equals(f.Name)))
                    .Where(f => f != null);

                var notExisting = fields.Where(f => parentDataSource.Fields.All(item => !item.Name.Equals(f.Name)));
                return existing.Concat(notExisting).ToList();
            }

            return new List<FieldVM>();
        }

        /// <summary>
        /// Builds one FieldVM per field of the entity found by connection and data source name; an
        /// unknown entity yields an empty list.
        /// </summary>
        public static List<FieldVM> CreateParentFields(IAtlasController atlas, NewDataSource dataSource)
        {
            var fields = new List<FieldVM>();
            var entity = atlas.EntityByName(dataSource.ServerQueryVm.ConnectionName, dataSource.Name);
            if (entity != null)
            {
                foreach (var field in entity.Fields.Values.Select(entityField => new FieldVM(dataSource, entityField)))
                {
                    fields.Add(field);
                }
            }

            return fields;
        }

        /// <summary>
        /// Lazily yields the fields of the direct child data sources only; grandchildren are not
        /// visited.
        /// </summary>
        public IEnumerable<FieldVM> GetChildFields(FieldVM uploadFieldVm)
        {
            var dataSource = uploadFieldVm.DataSource;
            foreach (var childDataSource in dataSource.ChildDataSources)
            {
                foreach (var field in childDataSource.Fields)
                {
                    yield return field;
                }
            }
        }

        /// <summary>
        /// Only one field keeps the auto-increment date flag: when the column changes from one
        /// field to a different non-null field, the old field's flag is cleared, while setting null
        /// leaves the old flag as it was.
        /// </summary>
        public FieldVM AutoIncrementDateColumn
        {
            get => _autoIncrementDateColumn;
            set
            {
                var tmp = _autoIncrementDateColumn;
                if (SetAutoIncrementDateColumn(value))
                {
                    //Remove the old auto id field
                    if (value != null && tmp != null && tmp != value)
                    {
                        tmp.UploadProperties.IsAutoIncrementDate = false;
                    }
                }
            }
        }

        public bool SetAutoIncrementDateColumn(FieldVM value)
        {
            return Set(() => AutoIncrementDateColumn, ref _autoIncrementDateColumn, value);
        }

        /// <summary>
        /// Computed on every read, so it raises no notification by itself; OnValueTypeChanged must
        /// run after value types change.
        /// </summary>
        public bool HasMultiColumns => UploadFields.Any(col => col.UploadProperties.ValueType == UploadValueType.MultiColumns);

        public ObservableCollection2<FieldVM> UploadFields => ServerQueryVm.SelectedFields;

        public void OnValueTypeChanged()
        {
            RaisePropertyChanged(() => HasMultiColumns);
        }

        /// <summary>
        /// Single-value kinds reset the field to 1 column and MultiColumns takes NumColumns before
        /// the type is assigned; a value type not listed in the switch leaves the count untouched.
        /// </summary>
        public void SetFieldValueType(UploadFieldProperties field, UploadValueType valueType)
        {
            switch (valueType)
            {
                case UploadValueType.Value:
                case UploadValueType.Incremental:
                case UploadValueType.ParentField:
                case UploadValueType.ChildField:
                case UploadValueType.ReferenceField:
                    //Reset to 1 for normal value.
                    field.SetMultiColumns(1);
                    break;
                case UploadValueType.MultiColumns:
                    //Multi-colum is always set to N columns
                    field.SetMultiColumns(NumColumns);
                    break;
            }

            field.ValueType = valueType;
            OnValueTypeChanged();
        }

        /// <summary>
        /// A null target means the end of the list: with fields [A, B, C], MoveField(A, null) moves
        /// index 0 to index 2, giving [B, C, A]. If either field is not in the list, nothing moves.
        /// </summary>
        public void MoveField(FieldVM sourceFieldVm, FieldVM targetFieldVm)
        {
            var fields = UploadFields;
            var sourceIndex = fields.IndexOf(sourceFieldVm);
            var targetIndex = targetFieldVm == null ? fields.Count - 1 : fields.IndexOf(targetFieldVm);

            if (sourceIndex >= 0 && targetIndex >= 0)
            {
                fields.Move(sourceIndex, targetIndex);
                RebuildDataSourceFields();
            }
        }

        /// <summary>
        /// Rewrites every data source's Fields from SelectedFields, so each keeps only its own
        /// fields in selection order after a move.
        /// </summary>
        void RebuildDataSourceFields()
        {
            var dsFields = ServerQueryVm.SelectedFields.ToArray();
            foreach (var ds in ServerQueryVm.DataSources)
            {
                var fields = dsFields.Where(f => f.DataSource == ds).ToArray();
                ds.Fields.Clear();
                ds.Fields.AddRange(fields);
            }
        }

        void ConfigureAsNormalField(UploadFieldProperties field)
        {
            field.CanChangeValueType = true;
            field.CanUseNumberSequence = true;
            field.CanSetCommonOptions = true;
            field.CanSetMetaData = true;
        }

        /// <summary>
        /// Forces a plain value with no number sequence or auto date and locks those choices, but
        /// still allows common options and metadata.
        /// </summary>
        void ConfigureAsUpdateUniqueField(UploadFieldProperties field)
        {
            SetFieldValueType(field, UploadValueType.Value);
            field.IsNumberSequence = false;
            field.IsAutoIncrementDate = false;

            field.CanChangeValueType = false;
            field.CanUseNumberSequence = false;
            field.CanSetCommonOptions = true;
            field.CanSetMetaData = true;
        }

        /// <summary>
        /// Company fields take priority; otherwise a unique field in an Update upload is locked to
        /// a plain value, and every other field gets all options enabled.
        /// </summary>
        public void ConfigureUploadField(UploadFieldProperties field)
        {
            if (field.IsCompany)
            {
                ConfigureAsCompany(field);
            }
            else
            {
                if (UploadType == UploadQueryType.Update && field.IsUnique)
                {
                    ConfigureAsUpdateUniqueField(field);
                }
                else
                {
                    ConfigureAsNormalField(field);
                }
            }
        }

        /// <summary>
        /// Locks every option, including common options and metadata.
        /// </summary>
        void ConfigureAsCompany(UploadFieldProperties field)
        {
            SetFieldValueType(field, UploadValueType.Value);
            field.IsNumberSequence = false;
            field.IsAutoIncrementDate = false;

            field.CanChangeValueType = false;
            field.CanUseNumberSequence = false;
            field.CanSetCommonOptions = false;
            field.CanSetMetaData = false;
        }

        /// <summary>
        /// The flag is stored for any upload type, but fields are moved and reconfigured only for
        /// Update uploads. When turning it on the target is the last other unique field, or the
        /// first field when there is none; when turning it off the target is the last field,
        /// so MoveField sends it to the end.
        /// </summary>
        public void SetUniqueField(FieldVM fieldVm, bool isUnique)
        {
            fieldVm.UploadProperties.IsUnique = isUnique;

            if (UploadType == UploadQueryType.Update)
            {
                //Move the Unique field(s) to the top
                FieldVM targetFieldVm;
                if (isUnique)
                {
                    targetFieldVm = UploadFields.LastOrDefault(item => item != fieldVm && item.UploadProperties.IsUnique)
                        ?? UploadFields.FirstOrDefault();
                }
                else
                {
                    targetFieldVm = UploadFields.LastOrDefault();
                }

                MoveField(fieldVm, targetFieldVm);
                ConfigureUploadField(fieldVm.UploadProperties);
            }
        }

        #endregion
    }

    #endregion
}
