/*
 * Lists the filters of each template of an upload query in the filter tab of the upload inspector.
 * LoadQuery wraps each template's ServerQueryVm in a FilterServerGroup and passes itself as both
 * of the group's callbacks, so filter edits, additions and removals come back here. Added and
 * removed filters go straight to the filter's own data source. A deleted data source goes through
 * the inspector's current upload query. Duplicating or deleting a whole query throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.ViewModel;
using RalsaZo.Atlas.Controls.MVM.Inspectors;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Inspectors
{
    public class UploadFilterInspectorViewModel : InspectorEditFieldsViewModelBase, IFilterServerGroupCallback, IServerGroupCallback
    {
        /// <summary>
        /// One group per upload template, in the query's order.
        /// </summary>
        private readonly ObservableCollection<FilterServerGroup> _templates = new ObservableCollection<FilterServerGroup>();
       
        public UploadFilterInspectorViewModel(IAtlasController atlas, UploadInspectorViewModel inspector)
            : base(atlas, inspector, InspectorTab.Filter)
        {
            Inspector = inspector;
        }

        /// <summary>
        /// Used for popups and navigation, and to reach the current upload query when a data source
        /// is deleted.
        /// </summary>
        UploadInspectorViewModel Inspector { get; set; }
        #region Sample

        public static UploadFilterInspectorViewModel Sample
        {
            get
            {
                try
                {
                    // The group is given no callbacks, so it only shows the sample data source and
                    // its filters.
                    var m = new UploadFilterInspectorViewModel(null, null);
                    NewDataSource dataSource;
                    List<FieldVM> fieldVms;
                    List<NewFilter> filters;
                    FieldVM.CreateSamples(out dataSource, out fieldVms, out filters);
                    var vm = new ServerQueryVM(Guid.Empty);
                    vm.AddDataSource(dataSource);
                    foreach (var filter in filters)
                    {
                        dataSource.AddFilter(filter);
                    }
                    var t = new FilterServerGroup(true, vm, null, null, true);
                    m.Templates.Add(t);
                    return m;
                }
                catch (Exception ex)
                {
                    // Rethrows as a plain Exception whose message holds the whole text of the
                    // original, stack trace included.
                    throw new Exception(ex.ToString());
                }
            }
        }

        #endregion
        public ObservableCollection<FilterServerGroup> Templates
        {
            get { return _templates; }
        }

        /// <summary>
        /// Clears first, so a null query leaves the panel empty; otherwise it builds one group per
        /// template, each over that template's ServerQueryVm.
        /// </summary>
        public void LoadQuery(NewUploadQuery query)
        {
            Templates.Clear();
            if (query != null)
            {
                for (int i = 0; i < query.UploadTemplates.Count; i++)
                {
                    var t = query.UploadTemplates[i];
                    var template = new FilterServerGroup(true, t.ServerQueryVm, this, this, true);
                    Templates.Add(template);
                }
            }
        }

        /// <summary>
        /// The filter must already carry its DataSource; adding and removing both go through it.
        /// </summary>
        private void AddFilter(NewFilter filter)
        {
            filter.DataSource.AddFilter(filter);
        }

        /// <summary>
        /// Flattens the filters of all groups, in group order, for the base class's editing.
        /// </summary>
        protected override List<IEditField> GetEditFields()
        {
            return Templates.SelectMany(s => s.Filters).Cast<IEditField>().ToList();
        }

        #region Filter template group

        void IFilterServerGroupCallback.OnEditFilter(IEditField filterNode)
        {
            EditField(filterNode);
        }

        void IFilterServerGroupCallback.AddFilterFromAddMore(NewFilter filter)
        {
            AddFilter(filter);
        }

        void IFilterServerGroupCallback.RemoveFilter(NewFilter filter)
        {
            filter.DataSource.RemoveFilter(filter);
        }

        /// <summary>
        /// Uploads supply no filter-generation editor, so the shared NullObject is returned instead
        /// of null.
        /// </summary>
        FilterGenerationTemplateEditorViewModel IFilterServerGroupCallback.GetFilterGenerationEditor()
        {
            return FilterGenerationTemplateEditorViewModel.NullObject;
        }

        /// <summary>
        /// It is get-only with no initializer and is not set in the constructor, so it is always
        /// false.
        /// </summary>
        public bool IsPrimaryMasterQuery { get; }

        Navigation IServerGroupCallback.AddMoreNavigation
        {
            get { return Inspector.AddMoreNavigation; }
        }

        void IServerGroupCallback.ShowPopup(ShowDialogParameter parameter)
        {
            Inspector.ShowPopup(parameter);
        }

        void IServerGroupCallback.OnDuplicateQuery(ServerQueryVM serverQueryVm)
        {
            throw new NotSupportedException("Duplicate queryVm is not supported for Uploads");
        }

        void IServerGroupCallback.OnDeleteQuery(ServerQueryVM serverQueryVm)
        {
            throw new NotSupportedException("Delete queryVm is not supported for Uploads");
        }

        /// <summary>
        /// Finds the template whose ServerQueryVm matches the given one and deletes the data source
        /// through Inspector.UploadQuery; if no template matches, nothing happens.
        /// </summary>
        void IServerGroupCallback.OnDeleteDataSource(ServerQueryVM serverQueryVm, NewDataSource dataSource)
        {
            var template = Inspector.UploadQuery.UploadTemplates.FirstOrDefault(item => item.ServerQueryVm == serverQueryVm);
            if (template != null)
            {
                Inspector.UploadQuery.DeleteDataSource(template, dataSource);
            }
        }
        #endregion
    }
}
