/*
 * Keeps one editor view model for each layout of a loaded filter generation template, plus a fixed
 * in-query editor, and lets the user move filters among them. Load attaches a weak
 * collection-changed handler to the template's Layouts. SyncLayoutEditors then rebuilds the editor
 * list whenever layouts change, reuses editors whose layout object is still present and cleans up
 * the rest. Each layout's Filters collection is also watched, so any membership change raises
 * Changed and refreshes every bound property. ChangeFilterLayout, DragDropFilter and MoveFilter
 * edit those Filters collections directly, because a filter's presence in a layout's Filters is
 * the only record of where it goes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.FilterGeneration;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.AddIn;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.Model;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM.FilterGeneration.ViewModel
{
    public class FilterGenerationTemplateEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Each access builds a fresh instance through the private constructor, so its controller,
        /// callback and in-query editor are all null.
        /// </summary>
        public static FilterGenerationTemplateEditorViewModel NullObject => new FilterGenerationTemplateEditorViewModel();

        /// <summary>
        /// Links the editor to its owning query: GetFilterNode is handed to each template layout
        /// editor to resolve filters, and GetQueryInfo feeds the preview.
        /// </summary>
        public interface ICallback
        {
            FilterNode GetFilterNode(NewFilter filter);

            FilterGeneratorQueryInfo GetQueryInfo();
        }

        public ObservableCollection<FilterLayoutEditorViewModel> LayoutEditors { get; } = new ObservableCollection<FilterLayoutEditorViewModel>();
        /// <summary>
        /// Holds the in-query editor first, then LayoutEditors in template order, and is rebuilt
        /// after every sync, so the move-to choices always include leaving a filter in the query.
        /// </summary>
        public ObservableCollection<FilterLayoutEditorViewModel> MoveToFilterLayouts { get; } = new ObservableCollection<FilterLayoutEditorViewModel>();

        private FilterGenerationTemplateEditorViewModel()
        {

        }

        public FilterGenerationTemplateEditorViewModel(IAtlasController atlas, ICallback callback)
        {
            Atlas = atlas;
            Callback = callback;

            // The null checks run only outside the designer, so SampleBuilder, which passes a null
            // controller, can construct only in design mode.
            if (!IsInDesignMode)
            {
                if (Atlas == null) throw new Exception("Atlas not set");
                if (Callback == null) throw new Exception("Callback not set");
            }

            // The in-query editor gets no filter-node lookup and never joins LayoutEditors, so it
            // belongs to no template and its layout's Filters stay empty.
            InQueryLayoutEditor = new FilterLayoutEditorViewModel(Atlas, this, NewFilterLayout.CreateInQueryLayout(), null);
        }

        /// <summary>
        /// Releases every template editor and the in-query editor, then detaches the layouts
        /// handler, so a later template change no longer triggers a sync.
        /// </summary>
        public override void Cleanup()
        {
            foreach(FilterLayoutEditorViewModel layout in LayoutEditors)
            {
                CollectionChangedEventManager.RemoveHandler(layout.Layout.Filters, OnLayoutFiltersCollectionChanged);
                layout.Cleanup();
            }
            InQueryLayoutEditor.Cleanup();

            if (TemplateGeneration != null)
            {
                CollectionChangedEventManager.RemoveHandler(TemplateGeneration.Layouts, OnLayoutCollectionChanged);
            }
        }

        private void RefreshMoveToFilterLayouts()
        {
            // Clearing before re-adding keeps the order fixed: in-query first, then template
            // layouts.
            MoveToFilterLayouts.Clear();

            MoveToFilterLayouts.Add(InQueryLayoutEditor);
            MoveToFilterLayouts.AddRange(LayoutEditors);
        }

        private IAtlasController Atlas { get; }
        private ICallback Callback { get; }

        public string DragDropKeys
        {
            get
            {
                // Yields the keys joined by commas, for example "a,b" for two editors;
                // DragDropFilter looks up the source editor by matching the drag channel against
                // these same keys.
                return string.Join(",", LayoutEditors.Select(layout => layout.DragKey));
            }
        }

        public FilterLayoutEditorViewModel InQueryLayoutEditor { get; }

        public event EventHandler Changed;

        #region Load

        public void Load(ClientQueryVM queryVm)
        {
            if (queryVm == null) throw new ArgumentNullException(nameof(queryVm));

            Load(queryVm.FilterGenerationTemplate);
        }

        public void Load(ServerQueryVM serverQueryVm)
        {
            if (serverQueryVm == null) throw new ArgumentNullException(nameof(serverQueryVm));

            Load(serverQueryVm.FilterGenerationTemplate);
        }

        /// <summary>
        /// Loading a null template detaches from the old one but skips the sync, so the current
        /// editors stay as they are.
        /// </summary>
        private void Load(NewFilterGenerationTemplate templateGeneration)
        {
            if (TemplateGeneration != null)
            {
                // Detaching from the previous template first stops its layout changes from
                // resyncing this editor.
                CollectionChangedEventManager.RemoveHandler(TemplateGeneration.Layouts, OnLayoutCollectionChanged);
            }

            TemplateGeneration = templateGeneration;

            if (TemplateGeneration != null)
            {
                // Removing before adding prevents a second registration when the same template is
                // loaded again.
                CollectionChangedEventManager.RemoveHandler(TemplateGeneration.Layouts, OnLayoutCollectionChanged);
                CollectionChangedEventManager.AddHandler(TemplateGeneration.Layouts, OnLayoutCollectionChanged);

                SyncLayoutEditors();
            }
        }

        private NewFilterGenerationTemplate TemplateGeneration { get; set; }

        private void OnLayoutCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncLayoutEditors();
        }

        private void SyncLayoutEditors()
        {
            if (TemplateGeneration != null)
            {
                List<FilterLayoutEditorViewModel> updatedLayoutEditors = new List<FilterLayoutEditorViewModel>();
                List<FilterLayoutEditorViewModel> existingLayoutEditors = LayoutEditors.ToList();

                foreach (NewFilterLayout layout in TemplateGeneration.Layouts)
                {
                    if (layout == null) throw new Exception("layout is null");
                    if (Callback == null) throw new Exception("Callback is null");

                    // Check the model if there's already a editor for it.
                    FilterLayoutEditorViewModel layoutEditor = existingLayoutEditors.FirstOrDefault(existingLayot =>
                    {
                        if (existingLayot == null) throw new Exception("existingLayot is null. Should never be null.");

                        return existingLayot.Layout == layout;
                    });

                    if (layoutEditor == null)
                    {
                        layoutEditor = new FilterLayoutEditorViewModel(Atlas, this, layout, Callback.GetFilterNode);
                    }

                    updatedLayoutEditors.Add(layoutEditor);
                }

                // Handlers come off every old editor and go back on every current one, so a reused
                // editor ends with exactly one Filters handler.
                foreach (var editor in existingLayoutEditors)
                {
                    CollectionChangedEventManager.RemoveHandler(editor.Layout.Filters, OnLayoutFiltersCollectionChanged);
                }

                LayoutEditors.Clear();
                LayoutEditors.AddRange(updatedLayoutEditors);

                foreach (var editor in LayoutEditors)
                {
                    CollectionChangedEventManager.AddHandler(editor.Layout.Filters, OnLayoutFiltersCollectionChanged);
                }

                // Clean up unused editors
                foreach (FilterLayoutEditorViewModel existing in existingLayoutEditors.Where(existing => LayoutEditors.Contains(existing) == false).ToList())
                {
                    existing.Cleanup();
                }
            }

            // Runs even when no template is loaded, so MoveToFilterLayouts always holds at least
            // the in-query editor.
            RefreshMoveToFilterLayouts();
            RaiseChanged();
        }

        private void OnLayoutFiltersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaiseChanged();

        }

        public Visibility EditorVisibility
        {
            get
            {
                // Only template layout editors count, so filters left in the query never make the
                // editor visible.
                if (LayoutEditors.Any(layout => layout.FilterNodes.Any()))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public Visibility LayoutDropDownVisibility
        {
            get
            {
                if (LayoutEditors.Any())
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// A new command is created on every read. Only the template layouts are previewed, and any
        /// failure is shown to the user instead of being thrown.
        /// </summary>
        public RelayCommand PreviewCommand => new RelayCommand(() =>
        {
            try
            {
                List<IFilterLayout> layouts = LayoutEditors.Select(e => e.Layout).ToList<IFilterLayout>();
                FilterGeneratorQueryInfo queryInfo = GetQueryInfo();

                Atlas.AtlasAddIn.GetFilterGenerator().Preview(queryInfo, layouts);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Could not preview", ex);
            }
        });

        public FilterGeneratorQueryInfo GetQueryInfo()
        {
            return Callback.GetQueryInfo();
        }

        /// <summary>
        /// Removes the filter's Info from every template layout, then adds it to the chosen one.
        /// Choosing the in-query editor therefore only removes it, which is how a filter stops
        /// being generated. Null arguments return at once with no change and no Changed event.
        /// </summary>
        public FilterLayoutEditorViewModel ChangeFilterLayout(FilterNode filterNode, FilterLayoutEditorViewModel layoutEditor)
        {
            // P.S. The layout.Filters indicate WHICH FILTERS are IN the layout. 
            //      There's nothing in the model that tells if a filter is in some layout, 
            //      the models is always only a reflection of tbe UI/ViewModel.

            if (filterNode == null || layoutEditor == null)
            {
                return layoutEditor;
            }

            foreach (FilterLayoutEditorViewModel layout in LayoutEditors)
            {
                layout.Layout.Filters.Remove(filterNode.Info);
            }

            // Only add the filter to the filterLayout if it's not the InQueryLayout
            if (layoutEditor != InQueryLayoutEditor)
            {
                layoutEditor.Layout.Filters.Add(filterNode.Info);
            }

            RaiseChanged();

            return layoutEditor;
        }

        private void RaiseChanged()
        {
            Changed?.Invoke(this, new EventArgs());
            // An empty property name tells WPF that every property changed, so computed values
            // such as EditorVisibility and DragDropKeys are read again.
            RaisePropertyChanged(string.Empty);
        }

        public bool IsGenerateFilter(FilterNode filterNode)
        {
            // True when any template layout editor holds the node; the in-query editor is never
            // searched.
            return LayoutEditors.FirstOrDefault(layoutEditor => layoutEditor.FilterNodes.Contains(filterNode)) != null;
        }

        public void DragDropFilter(FilterLayoutEditorViewModel dropLayout, DragMoveParameter2 moveParameter)
        {
            FilterLayoutEditorViewModel to = dropLayout;

            // First throws InvalidOperationException when no editor in LayoutEditors has a DragKey
            // equal to the drag channel.
            FilterLayoutEditorViewModel from = LayoutEditors.First(layout => layout.DragKey == moveParameter.DragChannel);

            MoveFilter(from, to, moveParameter.From, moveParameter.To);

            RaiseChanged();
        }

        /// <summary>
        /// Within one layout, the filter at from moves to to. A to that is out of range moves it to
        /// the end: with 3 filters, from 0 and to 5 gives Move(0, 2). Between layouts, the filter
        /// is removed from the source and inserted at to, or appended when to is out of range. An
        /// invalid from, or from equal to to in the same layout, changes nothing.
        /// </summary>
        private void MoveFilter(FilterLayoutEditorViewModel source, FilterLayoutEditorViewModel target, int from, int to)
        {
            ObservableCollection<NewFilter> sourceLayoutFilters = null;
            ObservableCollection<NewFilter> targetLayoutFilters = null;

            if (source == target)
            {
                sourceLayoutFilters = source.Layout.Filters;
                targetLayoutFilters = source.Layout.Filters;
            }
            else
            {
                sourceLayoutFilters = source.Layout.Filters;
                targetLayoutFilters = target.Layout.Filters;
            }

            if (sourceLayoutFilters != null && targetLayoutFilters != null)
            {
                if (sourceLayoutFilters == targetLayoutFilters)
                {
                    // In same column or row
                    if (from != to && from >= 0 && from < sourceLayoutFilters.Count)
                    {
                        if (to >= 0 && to < sourceLayoutFilters.Count)
                        {
                            sourceLayoutFilters.Move(from, to);
                        }
                        else
                        {
                            sourceLayoutFilters.Move(from, sourceLayoutFilters.Count - 1);
                        }
                    }
                }
                else
                {
                    // Between columns or rows. Move to another layout
                    if (from >= 0 && from < sourceLayoutFilters.Count)
                    {
                        NewFilter tmp = sourceLayoutFilters[from];
                        sourceLayoutFilters.RemoveAt(from);
                        if (to >= 0 && to < targetLayoutFilters.Count)
                        {
                            targetLayoutFilters.Insert(to, tmp);
                        }
                        else
                        {
                            targetLayoutFilters.Add(tmp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current filterLayout for the filterNode, or an <see cref="InQueryLayoutEditor"/> if not found
        /// </summary>
        /// <param name="filterNode"></param>
        /// <returns></returns>
        public FilterLayoutEditorViewModel GetFilterLayout(FilterNode filterNode)
        {
            // Editors are searched in template order and the first match wins.
            return LayoutEditors.FirstOrDefault(editor => editor.FilterNodes.Contains(filterNode))
                            ?? InQueryLayoutEditor;
        }

        #endregion

        #region Sample

        public static SampleBuilder Sample => new SampleBuilder();

        /// <summary>
        /// Builds a design-time sample that acts as its own callback; nodes lets GetFilterNode map
        /// a filter back to its sample node.
        /// </summary>
        public class SampleBuilder : ICallback
        {
            private FilterGenerationTemplateEditorViewModel vm;
            private NewFilterGenerationTemplate gen;
            private List<FilterNode> nodes = new List<FilterNode>();

            public SampleBuilder()
            {
                vm = new FilterGenerationTemplateEditorViewModel(null, this);
                gen = new NewFilterGenerationTemplate();
                // The order of these two calls fixes Layouts[0] as the row layout and Layouts[1]
                // as the column layout, which AddRowFilter and AddColumnFilter depend on.
                gen.Layouts.Add(NewFilterLayout.CreateRowFilterLayout());
                gen.Layouts.Add(NewFilterLayout.CreateColumnFilterLayout());
            }

            /// <summary>
            /// Creates a sample node, records it for lookup and appends its Info to the row layout,
            /// then returns the builder so calls can be chained.
            /// </summary>
            public IndexerCallback<SampleBuilder, string> AddRowFilter => new IndexerCallback<SampleBuilder, string>(filterName =>
            {
                FilterNode node = FilterNode.CreateSample(filterName, "*");

                nodes.Add(node);
                gen.Layouts[0].Filters.Add(node.Info);

                return this;
            });

            /// <summary>
            /// Same as AddRowFilter, but the Info goes into the column layout at Layouts[1].
            /// </summary>
            public IndexerCallback<SampleBuilder, string> AddColumnFilter => new IndexerCallback<SampleBuilder, string>(filterName =>
            {
                FilterNode node = FilterNode.CreateSample(filterName, "*");

                nodes.Add(node);
                gen.Layouts[1].Filters.Add(node.Info);

                return this;
            });

            public FilterGenerationTemplateEditorViewModel ViewModel
            {
                get
                {
                    // Every read loads the template again; a failure is recorded with
                    // DesignTimeLocator and then rethrown.
                    try
                    {
                        vm.Load(gen);
                        return vm;
                    }
                    catch (Exception ex)
                    {
                        DesignTimeLocator.Instance.AddError(ex);
                        throw;
                    }
                }
            }

            public FilterNode GetFilterNode(NewFilter filter)
            {
                // Matches by reference against each node's Info and returns null when no sample
                // node owns the filter.
                var result = nodes.FirstOrDefault(n => ReferenceEquals(n.Info, filter));

                return result;
            }

            public FilterGeneratorQueryInfo GetQueryInfo()
            {
                return FilterGeneratorQueryInfo.CreateOtherQuery();
            }
        }

        #endregion
    }
}
