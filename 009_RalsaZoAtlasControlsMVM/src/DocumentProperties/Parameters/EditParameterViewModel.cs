/*
 * Edits one document parameter at a time out of a list, and Next and Previous step through that
 * list. Loading a parameter clears the editing flag on every entry, marks the loaded one as
 * editing, copies its name and value into editable fields, and lists the titles of the items that
 * use it. Saving writes the value back and saves it through the callback, renames only if the name
 * differs, then runs the optional save action. Any failure is shown as an error message through
 * the controller.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.Parameters
{
    public class EditParameterViewModel : ViewModelBase {

		/// <summary>
		/// Creates an instance of EditParameterViewModel
		/// </summary>
		/// <param name="callback">message callback</param>
		/// <param name="parameter">selected parameter to edit</param>
		/// <param name="onSaveCallback">save callback action</param>
		public EditParameterViewModel(IEditParameterCallback callback, ParameterViewModel parameter, Action onSaveCallback, IList<ParameterViewModel> parameters) {
		    // Callback and Parameters must be assigned before LoadParameter, which uses both to
		    // reset flags and to find usages.
		    this.Callback = callback;
		    this.OnSaveCallback = onSaveCallback;
		    this.Parameters = parameters;
		    LoadParameter(parameter);
		}
		
		private void LoadParameter(ParameterViewModel parameter)
		{
		    UsedByTitles.Clear();
		    // Flags are reset before the new parameter is marked, so only the loaded parameter
		    // ends up with IsEditing set.
		    ResetEditingFlags(this.Parameters);
		    this.Parameter = parameter;
		    Parameter.IsEditing = true;
            this.Name = parameter.Name;
		    this.Value = parameter.Value;
		    FindUsages();
		}

	    public static void ResetEditingFlags(IList<ParameterViewModel> parameters)
	    {
	        foreach (var viewModel in parameters)
	        {
	            viewModel.IsEditing = false;
	        }
	    }

	    private IEditParameterCallback Callback { get; set; }
		private ParameterViewModel _parameter;
		private string _name;
		private object _value;

		public RelayCommand NextCommand
		{
			get
			{
				return new RelayCommand(()=>
				{
					// CanExecute disables this on the last parameter, so index + 1 stays in range;
					// with three parameters and index 1 loaded, Next loads index 2 and then
					// disables.
					var nextParameter = Parameters[Parameters.IndexOf(Parameter) + 1];
					LoadParameter(nextParameter);
				}, ()=>Parameters.LastOrDefault() != Parameter);
			}
		}

		public RelayCommand PreviousCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					// CanExecute disables this on the first parameter, so index - 1 never goes
					// below zero.
					var nextParameter = Parameters[Parameters.IndexOf(Parameter) - 1];
					LoadParameter(nextParameter);
				}, () => Parameters.FirstOrDefault() != Parameter);
			}
		}

		public ParameterViewModel Parameter
		{
			get { return _parameter; }
			set { _parameter = value; }
		}

	    private Action OnSaveCallback { get; set; }
		private IList<ParameterViewModel> Parameters { get; set; }

		public static EditParameterViewModel Sample
		{
			get
			{
				try
				{
					var param = new DocumentParameter
					{
						Name = "MyParam",
                        Value = "100"
					};
					var parameters = new ParameterViewModel(param, null);
					return new EditParameterViewModel(null, parameters, null, new List<ParameterViewModel>(new[] { parameters }));
				}
				catch (Exception e)
				{
					throw new Exception(e.ToString());
				}
			}
		}

		/// <summary>
		/// Gets the name of the variable parameter
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { Set(() => Name, ref _name, value); }
		}
		/// <summary>
		/// Gets the corresponding value of the parameter
		/// </summary>
		public object Value
		{
			get { return _value; }
			set { Set(() => Value, ref _value, value); }
		}

		public RelayCommand SaveCommand {
			get
			{
				return new RelayCommand(() =>
				{
					try
					{
					    // The edited value is copied onto the parameter before saving; a rename
					    // happens only after the save succeeds.
					    Parameter.Value = Value;
						Callback.SaveParameter(Parameter);
                        if (IsNameChanged)
                        {
                            Callback.OnRenameParameter(Parameter, Name);
                        }
						OnSaveCallback?.Invoke();
					}
					catch (Exception exception)
					{
						Callback.Atlas.ShowErrorMessage("Failed to save parameter",exception);
					}
				}, () => !IsNameChanged || Callback.CanRenameParameter(Parameter, Name));
			}
		}

		/// <summary>
		/// string.Equals is ordinal and case-sensitive, so changing "Param" to "param" counts as a
		/// rename.
		/// </summary>
		private bool IsNameChanged => !Parameter.Name.Equals(Name);

		private readonly ObservableCollection<string> _usedByTitles = new ObservableCollection<string>();
		public ObservableCollection<string> UsedByTitles => _usedByTitles;

		private void FindUsages()
		{
			if (Callback == null)
			{
				return;
			}
			var queryManager = Callback.Atlas.AtlasAddIn.DocumentQueryManager;
			// Usages are searched by the wrapped parameter's name rather than the edited Name
			// field.
			var parameterName = Parameter.Parameter.Name;
		    // Null results are dropped; client queries show their content control title, uploads
		    // and batch tasks show their Title, and anything else shows its ToString.
		    var titles = FindReferenceUsage.FindUsages(queryManager, parameterName).Where(item=> item != null).Select(item =>
		    {
		        if (item is ClientQuery clientQuery)
		        {
			        return clientQuery.ContentControlTitle;
		        }

		        if (item is UploadQuery upload)
		        {
			        return upload.Title;
		        }

		        if (item is BatchTask batch)
		        {
			        return batch.Title;
		        }

		        return item.ToString();
		    });
			UsedByTitles.Clear();
			UsedByTitles.AddRange(titles);
		}
    }
}
