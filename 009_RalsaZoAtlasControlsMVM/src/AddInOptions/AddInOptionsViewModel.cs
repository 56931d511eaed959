/*
 * Options view model over the application state. It offers two ways to insert formulas and hides
 * the Excel-only options when the host is not Excel.
 */
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.AddInOptions
{
	public class AddInOptionsViewModel : ViewModelBase
	{
		public AddInOptionsViewModel(ApplicationState state)
		{
			State = state;
		}

		public ApplicationState State { get; }

		public IList<FormulaInsertMethod> FormulaMethods
		{
			get
			{
				// A new array is created on every read, holding Native first and then UDF.
				return new[] {FormulaInsertMethod.Native, FormulaInsertMethod.UDF};
			}
		}

		public Visibility ExcelOptionsVisibility
		{
			get
			{
				// Collapsed also takes the section out of the layout, so it leaves no empty space.
				if (State.IsExcel == false)
					return Visibility.Collapsed;
				return Visibility.Visible;

			}
		}

		public static AddInOptionsViewModel Sample => new AddInOptionsViewModel(ApplicationState.CreateSample());
	}
}
