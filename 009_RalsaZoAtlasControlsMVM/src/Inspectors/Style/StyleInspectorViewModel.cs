/*
 * Backs the style tab. It holds the query's presentation type, offers the types a user may switch
 * to, and swaps in a style inspector suited to the chosen type. LoadQuery must run first, because
 * switching the type and building an inspector both need QueryVm. Setting Type from the view
 * switches the query itself, while SetType, used on load, only records the query's current type
 * and rebuilds the inspector. Validation reports the style issues found by the query validation
 * helper.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors.Style
{
    public class StyleInspectorViewModel : ViewModelBase, IInspectorTabValidation, IInspectorTabItem
    {
        public StyleInspectorViewModel(IInspectorEditField inspector, IAtlasController atlas)
        {
            Inspector = inspector;
            Atlas = atlas;
            Validation = new InspectorValidation(InnerValidate);
        }

        public string Title
        {
            get { return AtlasLabel.Instance.Style; }
        }

        /// <summary>
        /// Any exception during the check is reported as an issue carrying its message, so a failed
        /// check does not show up as no style issues.
        /// </summary>
        private List<string> InnerValidate()
        {
            try
            {
                return ClientQueryVMValidation.CheckStyleIssues(QueryVm, Atlas);
            }
            catch (Exception ex)
            {
                return new List<string> { ex.Message };
            }
        }

        public InspectorValidation Validation { get; private set; }

        /// <summary>
        /// QueryVm is set before SetType so that the inspector can be built. The switchable types
        /// list is replaced on each load.
        /// </summary>
        public void LoadQuery(ClientQueryVM queryVm)
        {
            QueryVm = queryVm;
            SetType(queryVm.Type);
            this.SwitchableTypes = new List<QueryPresentationType>(new[]
            {
                QueryPresentationType.ReportList,
                QueryPresentationType.ReportSummary,
                QueryPresentationType.ReportMatrix,
            });
        }

        private IAtlasController _atlas;
        public IAtlasController Atlas
        {
            get
            {
                return _atlas;
            }
            set
            {
                _atlas = value;
            }
        }

        public ClientQueryVM QueryVm { get; set; }
        public List<QueryPresentationType> SwitchableTypes { get; set; }

        private QueryPresentationType _type;
        public QueryPresentationType Type
        {
            get { return _type; }
            set
            {
                // Set's result is not checked, so assigning the same value still switches the
                // query and rebuilds the inspector. With no query loaded, only the field changes.
                Set<QueryPresentationType>(() => Type, ref _type, value);
                if (QueryVm != null)
                {
                    QueryVm.SwitchType(value);
                    CreateStyleInspector(value);
                }
            }
        }

        private bool _canChangeStyle;
        public bool CanChangeStyle
        {
            get { return _canChangeStyle; }
            set { Set(() => CanChangeStyle, ref _canChangeStyle, value); }
        }

        /// <summary>
        /// Both flags are cleared first, so only list and summary reports end up with an inspector,
        /// while a matrix or any other type gets a null Style. With no query loaded, Style keeps
        /// its old value.
        /// </summary>
        private void CreateStyleInspector(QueryPresentationType value)
        {
            this.CanChangeStyle = false;
            this.HasStyleInspector = false;

            if (this.QueryVm != null)
            {
                switch (value)
                {
                    case QueryPresentationType.ReportList:
                    case QueryPresentationType.ReportSummary:
                        Style = new ReportStyleInspectorViewModel(this.Atlas, this.Inspector, this.QueryVm);
                        this.CanChangeStyle = true;
                        this.HasStyleInspector = true;
                        break;
                    default:
                        Style = null;
                        break;
                }
            }
        }

        public IInspectorEditField Inspector { get; set; }

        private bool _hasStyleInspector;
        public bool HasStyleInspector
        {
            get { return _hasStyleInspector; }
            set
            {
                // IsVisible is derived from this flag, so its change notice is raised too.
                Set(() => HasStyleInspector, ref _hasStyleInspector, value);
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public void SetType(QueryPresentationType value)
        {
            // Unlike the Type setter, this does not call SwitchType on the query.
            Set<QueryPresentationType>(() => Type, ref _type, value);
            CreateStyleInspector(value);
        }

        private IQueryStyleInspector _style;
        public IQueryStyleInspector Style
        {
            get { return _style; }
            set { Set(() => Style, ref _style, value); }
        }

        public static StyleInspectorViewModel SampleReport
        {
            get
            {
                // With no query loaded, setting Type here only stores the value, and Style is
                // given the sample report inspector directly.
                return new StyleInspectorViewModel(null, null)
                {
                    CanChangeStyle = true,
                    Type = QueryPresentationType.ReportSummary,
                    Style = ReportStyleInspectorViewModel.Sample.Inspector
                };
            }
        }


        public bool IsVisible
        {
            get
            {
                return HasStyleInspector;
            }
        }
    }
}
