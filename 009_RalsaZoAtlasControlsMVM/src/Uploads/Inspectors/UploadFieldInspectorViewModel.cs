/*
 * Shows the fields of each template of an upload query in the data tab of the upload inspector,
 * and sends edits back to the query. LoadQuery wraps every template of the query in an
 * UploadFieldTemplateGroup and passes itself as the group's callback. Adding, removing or editing
 * a field in a group therefore comes back here, and goes on to the query, the base class's
 * EditField or the owning inspector. LoadQuery has to run before fields are added or removed,
 * because those calls use UploadQuery, which is null until then. The static samples build groups
 * with no query or callback, for use at design time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Inspectors;
using RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Inspectors
{
    public class UploadFieldInspectorViewModel : InspectorEditFieldsViewModelBase, IFieldTemplateGroupCallback
    {
        /// <summary>
        /// Backing list for Templates; being readonly, bindings keep the same instance while
        /// LoadQuery refills it.
        /// </summary>
        private readonly Panes.Builders.Common.ObservableCollection2<UploadFieldTemplateGroup> _templates = new Panes.Builders.Common.ObservableCollection2<UploadFieldTemplateGroup>();

        public UploadFieldInspectorViewModel(IAtlasController atlas, UploadInspectorViewModel inspector)
            : base(atlas, inspector, InspectorTab.Data)
        {
            // Kept for ShowPopup and AddMoreNavigation, which both go through it; the samples pass
            // null here, so those members throw on sample instances.
            Inspector = inspector;
        }

        /// <summary>
        /// Set by LoadQuery or by the unique-fields sample, and null otherwise.
        /// </summary>
        public NewUploadQuery UploadQuery { get; private set; }
        public UploadInspectorViewModel Inspector { get; set; }
        #region Sample

        public static UploadFieldInspectorViewModel SampleTable
        {
            get
            {
                try
                {
                    // Built with no controller and no inspector, and its group has no query,
                    // template or callback, so it only supplies data to display; the sample
                    // filters are ignored.
                    var m = new UploadFieldInspectorViewModel(null, null);
                    NewDataSource dataSource;
                    List<FieldVM> fieldVms;
                    List<NewFilter> filters;
                    FieldVM.CreateSampleCustTable(out dataSource, out fieldVms, out filters);
                    var t = new UploadFieldTemplateGroup("Template", null, null, null) { ShowTitle = false, DataSource = dataSource };
                    t.Fields.AddRange(fieldVms.Select(f => new UploadFieldNode(null, null, f) { Name = f.Name, IsSelected = true }));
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
        public static UploadFieldInspectorViewModel SampleTableUniqueFields
        {
            get
            {
                try
                {
                    // Unlike the other samples, this one carries an update query on a sample SQL
                    // Server connection at localhost.
                    var m = new UploadFieldInspectorViewModel(null, null)
                    {
                        UploadQuery = new NewUploadQuery()
                        {
                            Connection = NewDataConnection.Create(ServiceBaseViewModel.CreateServiceSample("localhost", DataPlatform.MsSql)),
                            UploadType = UploadQueryType.Update
                        }
                    };
                    NewDataSource dataSource;
                    List<FieldVM> fieldVms;
                    List<NewFilter> filters;
                    FieldVM.CreateSampleCustTable(out dataSource, out fieldVms, out filters);
                    var t = new UploadFieldTemplateGroup("Template", null, null, null) { ShowTitle = false, DataSource = dataSource };
                    var nodes = fieldVms.Select(f => new UploadFieldNode(null, null, f) { Name = f.Name, IsSelected = true }).ToList();
                    // The first two sample fields become unique fields and the rest regular
                    // fields; if the sample gave five fields, two go to UniqueFields and three to
                    // Fields.
                    t.UniqueFields.AddRange(nodes.Take(2));
                    t.Fields.AddRange(nodes.Skip(2));
                    m.Templates.Add(t);
                    return m;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
        public static UploadFieldInspectorViewModel SampleJournal
        {
            get
            {
                try
                {
                    var m = new UploadFieldInspectorViewModel(null, null);
                    NewDataSource dataSource;
                    List<FieldVM> fieldVms;
                    List<NewFilter> filters;
                    FieldVM.CreateSampleCustTable(out dataSource, out fieldVms, out filters);
                    // The header group is filled from the CreateSampleCustTable fields and the
                    // lines group from the CreateSampleCustTrans fields, each with a visible
                    // title.
                    var header = new UploadFieldTemplateGroup("Header", null, null, null) { Title = "Journal Header", ShowTitle = true, DataSource = dataSource };
                    header.Fields.AddRange(fieldVms.Select(f => new UploadFieldNode(null, null, f) { Name = f.Name, IsSelected = true }));
                    FieldVM.CreateSampleCustTrans(out dataSource, out fieldVms, out filters);
                    var lines = new UploadFieldTemplateGroup("Lines", null, null, null) { Title = "Journal Lines", ShowTitle = true, DataSource = dataSource };
                    lines.Fields.AddRange(fieldVms.Select(f => new UploadFieldNode(null, null, f) { Name = f.Name, IsSelected = true }));
                    m.Templates.Add(header);
                    m.Templates.Add(lines);
                    return m;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        #endregion
        /// <summary>
        /// Replaces the groups with one per template of the query, in the query's order, named
        /// template0, template1 and so on; the new groups are built in a local list first, so
        /// Templates is cleared only after all of them exist.
        /// </summary>
        public void LoadQuery(NewUploadQuery query)
        {
            UploadQuery = query;
            var templates = new List<UploadFieldTemplateGroup>();
            // A null query is not handled here and fails when UploadTemplates is read.
            for (int i = 0; i < UploadQuery.UploadTemplates.Count; i++)
            {
                var t = UploadQuery.UploadTemplates[i];
                var template = new UploadFieldTemplateGroup("template" + i, UploadQuery, t, this);
                // For journals the first template is the header and every later one a line: with
                // three templates the titles are header, line, line.
                if (query.UploadType == UploadQueryType.Journal)
                {
                    template.ShowTitle = true;
                    if (i == 0)
                    {
                        template.Title = AtlasLabel.Instance.JournalHeader;
                    }
                    else
                    {
                        template.Title = AtlasLabel.Instance.JournalLine;
                    }
                }
                templates.Add(template);

            }
            // For journals this sets the first two titles again; the second only when there is one.
            switch (UploadQuery.UploadType)
            {
                case UploadQueryType.Journal:
                    templates[0].Title = AtlasLabel.Instance.JournalHeader;
                    if (templates.Count > 1)
                        templates[1].Title = AtlasLabel.Instance.JournalLine;
                    break;
            }
            Templates.Clear();
            Templates.AddRange(templates);
        }

        /// <summary>
        /// The first group, or null when nothing is loaded; for a journal this is the header group.
        /// </summary>
        public UploadFieldTemplateGroup PrimaryTemplate
        {
            get
            {
                return Templates.FirstOrDefault();
            }
        }

        public Panes.Builders.Common.ObservableCollection2<UploadFieldTemplateGroup> Templates
        {
            get { return _templates; }
        }

        /// <summary>
        /// Lists every field the base class can edit: for each template in order, its unique fields
        /// first and then its regular fields.
        /// </summary>
        protected override List<IEditField> GetEditFields()
        {
            return Templates.SelectMany(t => t.UniqueFields.Concat(t.Fields)).Cast<IEditField>().ToList();
        }

        // IFieldTemplateGroupCallback
        public void OnBrowseMainTable(FieldVM fieldVm)
        {
            throw new NotImplementedException("Main table browsing is not supported");
        }

        /// <summary>
        /// The template is not used; the edit goes through the base class's EditField.
        /// </summary>
        public void OnEditProperties(UploadFieldTemplateGroup template, UploadFieldNode fieldNode)
        {
            EditField(fieldNode);
        }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            Inspector.ShowPopup(parameter);
        }

        /// <summary>
        /// Acts on the template behind the group, through the query, so UploadQuery must already be
        /// set by LoadQuery.
        /// </summary>
        public void RemoveField(UploadFieldTemplateGroup template, FieldVM fieldVm)
        {
            UploadQuery.RemoveField(template.Template, fieldVm);
        }

        /// <summary>
        /// Adds to the template behind the group through the query, passing the controller; sample
        /// groups have a null Template, so this only works for groups created by LoadQuery.
        /// </summary>
        public void AddFieldFromAddMore(UploadFieldTemplateGroup template, FieldVM fieldVm)
        {
            UploadQuery.AddField(Atlas, template.Template, fieldVm);
        }

        public void OnBrowseFieldTable(FieldVM fieldVm)
        {
        }

        /// <summary>
        /// Delegates to the owning inspector and throws on sample instances, which have none.
        /// </summary>
        public Common.Navigation AddMoreNavigation
        {
            get { return Inspector.AddMoreNavigation; }
        }
    }
}
