/*
 * Lists every registered formula function for the insert-function dialog and passes the chosen
 * function's usage text to a callback. Each FunctionViewModel's InsertCommand calls back into
 * InsertFunction, which hands Usage to the callback given at construction.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Linq;
using Function = RalsaZo.Atlas.CommonClient.Compiler.Visitors.Function;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FunctionEditor
{
    public class FunctionEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so the last selection is shared by every instance and survives closing the
        /// dialog, and a reopened dialog selects that function again.
        /// </summary>
        private static string _lastSelectedFunctionName;

        public FunctionEditorViewModel(CreateFunctionDelegate create, System.Action<string> insertCallback)
        {
            InsertCallback = insertCallback;
            Functions = Function.Functions.Values
                    .Select(f => create(f, InsertFunction))
                    .OrderBy(f => f.Name)
                    .ToList();
            // A remembered name with no matching function falls back to the first entry, and
            // string.Equals compares it ordinally and case-sensitively. With no remembered name,
            // the next line picks the first entry; an empty list leaves SelectedFunction null.
            if (!string.IsNullOrWhiteSpace(_lastSelectedFunctionName))
            {
                SelectedFunction = Functions.FirstOrDefault(f => f.Name.Equals(_lastSelectedFunctionName)) ??
                    Functions.FirstOrDefault();
            }
            SelectedFunction = SelectedFunction ?? Functions.FirstOrDefault();
        }

        private System.Action<string> InsertCallback { get; }
        private void InsertFunction(FunctionViewModel function)
        {
            InsertCallback.Invoke(function.Usage);
        }

        public List<FunctionViewModel> Functions { get; }

        private FunctionViewModel _selectedFunction;
        public FunctionViewModel SelectedFunction
        {
            get => _selectedFunction;
            set
            {
                Set(() => SelectedFunction, ref _selectedFunction, value);
                // Null selections are not remembered, so clearing the selection keeps the previous
                // name.
                if (value != null)
                {
                    _lastSelectedFunctionName = value.Name;
                }
            }
        }
    }

    public class FunctionViewModel
    {
        public FunctionViewModel(Function function, System.Action<FunctionViewModel> insertCallback)
        {
            Function = function;
            InsertCallback = insertCallback;
        }

        private Function Function { get; }
        private System.Action<FunctionViewModel> InsertCallback { get; set; }

        public string Name => Function.Name;
        public string Usage => Function.Usage;
        public string Description => Function.Description;

        /// <summary>
        /// Each read creates a new command, which passes this view model to the callback.
        /// </summary>
        public RelayCommand InsertCommand => new RelayCommand(() => InsertCallback(this));
    }
}
