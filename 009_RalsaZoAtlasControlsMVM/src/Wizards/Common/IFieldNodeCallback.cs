/*
 * Host contracts for field nodes and filter nodes in the query wizard. Both expose the controller,
 * the application state and an IsPrimaryMasterQuery flag, and accept add, remove, edit-properties
 * and browse-main-table requests.
 */
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Common
{
    public interface IFieldNodeCallback
    {
        ApplicationState State { get; }
        IAtlasController Atlas { get; }

        void OnAddField(FieldNode fieldNode);
        void OnRemoveField(FieldNode fieldNode);
        void OnBrowseMainTable(FieldNode fieldNode);
        void OnEditProperties(FieldNode fieldNode);
        bool IsPrimaryMasterQuery { get; }
    }

    public interface IFilterNodeCallback
    {
        IAtlasController Atlas { get; }
        ApplicationState State { get; }

        void OnAddField(FilterNode filterNode);
        void OnRemoveField(FilterNode filterNode);
        void OnEditProperties(FilterNode filterNode);
        void OnBrowseMainTable(FilterNode filterNode);
        /// <summary>
        /// Only filter nodes get a pick request, a CanGenerateFilter flag and a filter-generation
        /// editor.
        /// </summary>
        void OnPickFilter(FilterNode filterNode);
        bool CanGenerateFilter { get; }
        RalsaZo.Atlas.Controls.MVM.FilterGeneration.ViewModel.FilterGenerationTemplateEditorViewModel GetFilterGenerationEditor();
        bool IsPrimaryMasterQuery { get; }
    }
}
