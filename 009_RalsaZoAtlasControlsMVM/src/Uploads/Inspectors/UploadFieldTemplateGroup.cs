/*
 * Shows one upload template's fields as two lists of nodes and rebuilds both from the template
 * whenever its field collection changes or a field's IsUnique flag changes. BuildFields reuses
 * existing nodes where it can and, for update uploads, puts unique-flagged fields into
 * UniqueFields and the rest into Fields. The drop commands never edit the lists themselves: they
 * turn drag indexes into Template.MoveField or Template.SetUniqueField calls, and the rebuild that
 * the template's change notification triggers then refreshes the lists. Picker-dialog and node
 * callbacks pass field additions, removals and table changes on to the owning callback or the
 * upload query. Subscriptions go through WPF weak event managers, and Cleanup removes the
 * collection subscription.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using System.Linq;
using RalsaZo.Atlas.Controls.MVM.Common;
using System.Collections.Specialized;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard;
using RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields;
using System;
using System.ComponentModel;
using RalsaZo.Atlas.CommonClient;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Inspectors
{
    public class UploadFieldTemplateGroup : ViewModelBase, IAddMoreFieldsCallback, IUploadFieldNodeCallback
    {
        /// <summary>
        /// BuildFields runs last because it needs Callback and TemplateServerQueryMv to be set.
        /// With a null template there is no server query, so both lists stay empty.
        /// </summary>
        public UploadFieldTemplateGroup(string dragChannel, NewUploadQuery uploadQuery, UploadQueryTemplate uploadTemplate, IFieldTemplateGroupCallback callback)
        {
            DragChannel = dragChannel;
            UploadQuery = uploadQuery;
            Callback = callback;

            Template = uploadTemplate;

            if (Template != null)
            {
                TemplateServerQueryMv = Template.ServerQueryVm;
                CollectionChangedEventManager.AddHandler(Template.UploadFields, OnFieldsChanged);
            }
            if (TemplateServerQueryMv != null)
            {
                DataSource = TemplateServerQueryMv.PrimaryDataSource;
            }

            BuildFields();
        }

        public bool ShowTitle { get; set; }

        NewDataSource _dataSource;

        private IFieldTemplateGroupCallback Callback { get; set; }
        private ServerQueryVM TemplateServerQueryMv { get; set; }
        public UploadQueryTemplate Template { get; set; }

        public NewDataSource DataSource
        {
            get
            {
                return _dataSource;
            }
            set
            {
                Set(() => DataSource, ref _dataSource, value);
            }
        }


        public string Title { get; set; }

        private NewUploadQuery UploadQuery { get; set; }

        /// <summary>
        /// Undoes the constructor's subscription to Template.UploadFields.
        /// </summary>
        public override void Cleanup()
        {
            if (Template != null)
                CollectionChangedEventManager.RemoveHandler(Template.UploadFields, OnFieldsChanged);
        }
        private void OnFieldsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildFields();
        }

        /// <summary>
        /// Channel name of the unique-field list, so a drop handler can tell which list a dragged
        /// node came from.
        /// </summary>
        public const string UNIQUE_DRAGCHANNEL = "Unique";

        public ObservableCollection2<UploadFieldNode> UniqueFields { get; } = new ObservableCollection2<UploadFieldNode>();
      
        public ObservableCollection2<UploadFieldNode> Fields { get; } = new ObservableCollection2<UploadFieldNode>();

        /// <summary>
        /// Rebuilds both lists from Template.UploadFields in template order and re-subscribes to
        /// each node's IsUnique change.
        /// </summary>
        private void BuildFields()
        {
            //unbind all nodes
            foreach(var uploadFieldNode in GetAllFields())
            {
                var uploadProperties = uploadFieldNode.Info.UploadProperties;
                // Unsubscribes the current nodes first, because some of them may not be part of
                // the rebuilt lists.
                PropertyChangedEventManager.RemoveHandler(uploadProperties, OnFieldPropertiesChanged, GetPropertyName(() => uploadProperties.IsUnique));
            }


            // If either dependency is missing, nothing is rebuilt and the old nodes stay
            // unsubscribed.
            if (Callback != null && TemplateServerQueryMv != null)
            {
                var fields = new List<UploadFieldNode>();
                var uniqueFields = new List<UploadFieldNode>();

                foreach (var output in Template.UploadFields)
                {
                    // Both lists are searched, so a field keeps its node when it moves between
                    // them.
                    var field = GetAllFields().FirstOrDefault(node => node.Info == output);

                    if (field == null)
                    {
                        EntityField entityField = null;
                        // A missing field keeps a null entity field; otherwise the entity is
                        // looked up by connection name and data-source name.
                        if (!output.IsMissing)
                        {
                            var entity = Atlas.EntityByName(TemplateServerQueryMv.ConnectionName, output.DataSource.Name);
                            if (entity != null)
                            {
                                entityField = entity.Fields[output.Name];
                            }
                        }
                        // New nodes start selected.
                        field = new UploadFieldNode(entityField, this, output) { IsSelected = true };
                    }
                    // Only update uploads use a separate key list; every other upload type puts
                    // all fields in Fields.
                    if (Template.UploadType == UploadQueryType.Update)
                    {
                        if (field.Info.UploadProperties.IsUnique)
                        {
                            uniqueFields.Add(field);
                        }
                        else
                        {
                            fields.Add(field);
                        }
                    }
                    else
                    {
                        fields.Add(field);
                    }
                }


                // Both lists are cleared and refilled rather than patched, which keeps them in
                // template order.
                Fields.Clear();
                Fields.AddRange(fields);

                UniqueFields.Clear();
                UniqueFields.AddRange(uniqueFields);

                //bind fields
                foreach (var fieldNode in GetAllFields())
                {
                    var uploadProperties = fieldNode.Info.UploadProperties;
                    var prop = GetPropertyName(() => uploadProperties.IsUnique);
                    // Removing before adding means repeated rebuilds never stack duplicate
                    // handlers on the same properties object.
                    PropertyChangedEventManager.RemoveHandler(uploadProperties, OnFieldPropertiesChanged, prop);
                    PropertyChangedEventManager.AddHandler(uploadProperties, OnFieldPropertiesChanged, prop);
                }
            }
        }

        private IEnumerable<UploadFieldNode> GetAllFields()
        {
            // Lists Fields first, then UniqueFields.
            return Fields.Concat(UniqueFields);
        }

        /// <summary>
        /// A change to any field's IsUnique flag rebuilds the lists. This is how SetUniqueField
        /// ends up moving a node from one list to the other.
        /// </summary>
        private void OnFieldPropertiesChanged(object sender, PropertyChangedEventArgs e)
        {
            BuildFields();
        }

        private void ShowAddFields(string tableKey)
        {
            // Does nothing unless the client is logged on.
            if (Atlas.Client.IsLoggedOn())
            {
                // Builds the picker's table tree from every data source of the template's query on
                // its connection.
                var tables = AddMoreFieldsViewModel.BuildOutputFields(Atlas, TemplateServerQueryMv.ConnectionName, TemplateServerQueryMv.DataSources).ToList();
                var addMoreFieldsMv = new AddMoreFieldsViewModel(Atlas.GetService(TemplateServerQueryMv.ConnectionName), this, tables);

                addMoreFieldsMv.NavigateTo(tableKey);

                // Resets the shared navigation stack so that this picker is its only and active
                // page before the popup opens.
                Callback.AddMoreNavigation.Clear();
                Callback.AddMoreNavigation.Push(addMoreFieldsMv);
                Callback.AddMoreNavigation.Active = addMoreFieldsMv;

                Callback.ShowPopup(AddMoreFieldsViewModel.GetDialogParameter(Callback.AddMoreNavigation)
                              .SetTitle("Add Fields"));
            }
        }
     
        public RelayCommand AddMoreCommand
        {
            get
            {
                // A new command is built on every get. It can execute only while DataSource is not
                // missing, and any failure is shown as an error message.
                return new RelayCommand(
                   () =>
                   {
                       try
                       {
                           ShowAddFields(TemplateServerQueryMv.PrimaryDataSource.Key);
                       }
                       catch (Exception err)
                       {
                           Callback.Atlas.ShowErrorMessage("Failed to add more fields for upload", err);
                       }

                   },
                   () => DataSource != null && !DataSource.IsMissing
               );
            }
        }   
        public string DragChannel { get; set; }
        
        public string DropChannel
        {
            get
            {
                // Accepts drags from this list's own channel and from the unique list; for example
                // a DragChannel of "Main" gives "Main,Unique".
                return $"{DragChannel},{UNIQUE_DRAGCHANNEL}";
            }
        }

        public RelayCommand<DragMoveParameter2> FieldDropCommand
        {
            get
            {
                // A negative To means the drop landed past the end, so the target is the last
                // field, or null when Fields is empty. For example, To = 2 targets Fields[2]. A
                // drag from this list reorders the field. A drag from the unique list clears the
                // field's unique flag, and that branch ignores the target.
                return new RelayCommand<DragMoveParameter2>(
                    move =>
                    {
                        try
                        {
                            FieldVM to = null;
                            var toIndex = move.To;
                            if (toIndex < 0 && Fields.Any())
                            {
                                to = Fields.Last().Info;
                            }
                            else if (toIndex >= 0)
                            {
                                to = Fields[toIndex].Info;
                            }

                            if (move.DragChannel.Equals(DragChannel))
                            {
                                var fieldNodeVM = Fields[move.From];
                                Template.MoveField(fieldNodeVM.Info, to);
                            }
                            else if (move.DragChannel.Equals(UNIQUE_DRAGCHANNEL))
                            {
                                var fieldNodeVM = UniqueFields[move.From];
                                Template.SetUniqueField(fieldNodeVM.Info, false);
                            }
                        }
                        catch (Exception err)
                        {
                            Atlas.ShowErrorMessage("Failed to move upload field", err);
                        }
                    }
                    );
            }
        }
        
        public RelayCommand<DragMoveParameter2> UniqueFieldDropCommand
        {
            get
            {
                // Mirror of FieldDropCommand for the key list. A drag within the list reorders it,
                // and a drag from Fields sets the unique flag, which moves the field here on
                // rebuild.
                return new RelayCommand<DragMoveParameter2>(
              move =>
              {
                  try
                  {
                      var dragChannel = move.DragChannel;
                      FieldVM to = null;
                      var toIndex = move.To;
                      if (toIndex < 0 && UniqueFields.Any())
                      {
                          to = UniqueFields.Last().Info;
                      }
                      else if (toIndex >= 0)
                      {
                          to = UniqueFields[toIndex].Info;
                      }
                      if (dragChannel.Equals(UNIQUE_DRAGCHANNEL))
                      {
                          var fieldNodeVM = UniqueFields[move.From];
                          Template.MoveField(fieldNodeVM.Info, to);
                      }
                      else if (dragChannel.Equals(DragChannel))
                      {
                          var fieldNodeVM = Fields[move.From];
                          Template.SetUniqueField(fieldNodeVM.Info, true);
                      }
                  }
                  catch (Exception err)
                  {
                      Atlas.ShowErrorMessage("Failed to move fieldVm in unique fields", err);
                  }
              }
              );

            }
        }

     
        public RelayCommand HideAllFieldsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Goes through every template field, so fields in both lists are hidden.
                    foreach(var fieldVm in Template.UploadFields)
                    {
                        fieldVm.StyleProperties.IsVisible = false;
                    }
                });
            }
        }
        public RelayCommand ShowAllFieldsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    foreach (var fieldVm in Template.UploadFields)
                    {
                        fieldVm.StyleProperties.IsVisible = true;
                    }
                }
                );
            }
        }

        public Navigation RootNavigation
        {
            // The picker's navigation stack belongs to the callback and is shared with
            // ShowAddFields.
            get { return Callback.AddMoreNavigation; }
        }

        void IAddMoreFieldsCallback.OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
        {
            var dsKey = table.Key;
            var fieldName = fieldInfo.Name;
            // Matches the node by data-source key and field name. First throws if no node matches,
            // and nothing here catches it.
            var fieldNode = GetAllFields().First(node => node.Info.IsEqual(dsKey, fieldName));
            Callback.RemoveField(this, fieldNode.Info);
        }

        void IAddMoreFieldsCallback.OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
        {
            var dsKey = table.Key;
            // Wraps the picked entity field in a FieldVM bound to the query's data source with
            // that key; the callback adds it to the template.
            var fieldVm = new FieldVM(TemplateServerQueryMv.GetDataSource(dsKey), fieldInfo.EntityField);
            Callback.AddFieldFromAddMore(this, fieldVm);
        }

        void IAddMoreFieldsCallback.OnJoinMainTable(TableInfo mainTable)
        {
            // Registers the joined table on the query and also adds it to its parent data source's
            // children, so both places see the join.
            var parentDsKey = mainTable.ParentDataSource.Key;
            var parentDs = TemplateServerQueryMv.GetDataSource(parentDsKey);
            var childDs = mainTable.Info;
            TemplateServerQueryMv.AddDataSource(childDs);
            parentDs.ChildDataSources.Add(childDs);
        }

        bool IAddMoreFieldsCallback.IsNumericOnly
        {
            // Fields of any type may be picked.
            get { return false; }
        }

        public IAtlasController Atlas
        {
            get
            {
                return Callback.Atlas;
            }
        }

        void IAddMoreFieldsCallback.OnDeleteTable(TableInfo table)
        {
            try
            {
                // The upload query removes the table's data source from this template, and
                // failures are shown rather than thrown.
                UploadQuery.DeleteDataSource(Template, table.Info);
            }
            catch (Exception err)
            {
                Callback.Atlas.ShowErrorMessage("Failed to delete table", err);
            }
        }

        public ApplicationState State
        {
            get
            {
                return Atlas.State;
            }
        }

        public void OnAddField(UploadFieldNode field)
        {

        }

        public void OnRemoveField(UploadFieldNode field)
        {
            // Removal is left to the callback. The lists refresh through the template's
            // collection-changed handler.
            Callback.RemoveField(this, field.Info);
        }

        public void OnBrowseMainTable(UploadFieldNode field)
        {
            // Passes only the field's FieldVM on, without this group.
            Callback.OnBrowseMainTable(field.Info);
        }

        public void OnEditProperties(UploadFieldNode field)
        {
            // Passes both this group and the node so the callback knows which template the edited
            // field belongs to.
            Callback.OnEditProperties(this, field);
        }
    }

}
