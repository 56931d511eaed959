/*
 * Hosts the document settings pane as two tabs, parameters and usages, each wrapping a content
 * view model and its toolbar commands. The constructor builds both tabs and selects the first one.
 * Setting ActiveItem raises a Help change when the selection actually changes, then always calls
 * Update. Update forwards to the active tab and from there to its content if that content listens
 * for updates. Help comes from the active tab's content when it is a help source, and is otherwise
 * an empty help model.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.DocumentProperties.Navigation;
using RalsaZo.Atlas.Controls.MVM.DocumentProperties.Parameters;
using RalsaZo.Atlas.Controls.MVM.Panes;

namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.PropertiesContainer
{
	public class DocumentSettingsPaneViewModel : ViewModelBase, IUpdateListener
	{
		/// <summary>
		/// Creates an instance of DocumentSettingsPaneViewModel
		/// </summary>
		public DocumentSettingsPaneViewModel(IAtlasController atlas, ParametersPaneViewModel parameters, DocumentNavigationViewModel navigation)
		{
			Atlas = atlas;
			Navigation = navigation;
			Parameters = parameters;
			Items.Add(ParametersTab = new PropertiesTabItemViewModel
			{
				Title = AtlasLabel.Instance.Parameters,
				Content = Parameters,
				Commands = {
					new CommandViewModel(Parameters.AddMissingReferenceCommand) 
					{
							Label = "Add missing references",
							ToolTip = "Adds all missing references as parameters",
					},
					new CommandViewModel(Parameters.ForceRefreshCommand) 
					{
							Label = AtlasLabel.Instance.RefreshAll,
							ToolTip = "Force refresh queries that reference parameters",
					}
				}
			});
			Items.Add(NavigationTab = new PropertiesTabItemViewModel()
			{
				Title = AtlasLabel.Instance.Usages,
				Content = Navigation,
				Commands = { new CommandViewModel(Navigation.RefreshCommand) {Label = AtlasLabel.Instance.Refresh, ToolTip = "Refreshes the navigation pane"} }
			});
			// SetActiveItem is used instead of the setter, so construction selects the parameters
			// tab without calling Update or raising a Help change.
			SetActiveItem(Items.First());
		}

		private PropertiesTabItemViewModel _activeItem;
		public PropertiesTabItemViewModel ActiveItem
		{
			get { return _activeItem; }
			set
			{
				// Update runs even when the same tab is selected again, so reselecting a tab
				// refreshes its content.
				if (SetActiveItem(value))
				{
					RaisePropertyChanged(()=>Help);
				}

				Update();
			}
		}

		/// <summary>
		/// MVVM Light's Set returns true only when the value changed, which the setter uses to
		/// decide whether Help needs a notification.
		/// </summary>
		public bool SetActiveItem(PropertiesTabItemViewModel tab)
		{
			return Set(() => ActiveItem, ref _activeItem, tab);
		}

		private readonly ObservableCollection<PropertiesTabItemViewModel> _items = new ObservableCollection<PropertiesTabItemViewModel>();
		public PropertiesTabItemViewModel CacheListTab { get; set; }
		public ObservableCollection<PropertiesTabItemViewModel> Items
		{
			get { return _items; }
		}
		public PropertiesTabItemViewModel NavigationTab { get; set; }
		public PropertiesTabItemViewModel ParametersTab { get; set; }
		private IAtlasController Atlas { get; set; }
		private DocumentNavigationViewModel Navigation { get; set; }
		private ParametersPaneViewModel Parameters { get; set; }

		/// <summary>
		/// Updates the active item
		/// </summary>
		public void Update()
		{
			ActiveItem?.Update();
		}

		/// <summary>
		/// Returns a sample viewmodel
		/// </summary>
		/// <exception cref="Exception">when failed to generate the viewmodel</exception>
		public static DocumentSettingsPaneViewModel Sample
		{
			get
			{
				try
				{
					var parametersSample = ParametersPaneViewModel.Sample;
					var navigationSample = DocumentNavigationViewModel.Sample;
					// The sample has no controller; it selects the navigation tab through the
					// setter, so that tab's Update also runs.
					var viewModel = new DocumentSettingsPaneViewModel(null, parametersSample, navigationSample);
					viewModel.ActiveItem = viewModel.NavigationTab;
					return viewModel;
				}
				catch (Exception e)
				{
					throw new Exception("Sample Exception: " + e);
				}
			}
		}

		public HelpViewModel Help => (ActiveItem.Content as IHelpSource)?.Help ?? HelpViewModel.Empty;
	}
}
