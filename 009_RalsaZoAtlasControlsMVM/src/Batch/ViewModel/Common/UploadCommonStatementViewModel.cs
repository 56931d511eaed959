/*
 * Wraps a new or existing UploadStatement and exposes its fields as bindable properties that write
 * directly to the statement. The name and configuration text are computed by the base description
 * on every read, so they always match the statement's current fields.
 */
using System.Linq.Expressions;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Common
{
	public class UploadCommonStatementViewModel : CommonStatementViewModel
	{
		public UploadCommonStatementViewModel()
		{
			Statement = new UploadStatement();
		}

		public UploadCommonStatementViewModel(UploadStatement statement)
		{
			Statement = statement;
		}

		public UploadStatement Statement { get; }
		
		public string Title
		{
			get => Statement.Title;
			set
			{
				Statement.Title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		public string SplitByColumnFieldKey
		{
			get => Statement.SplitByColumnFieldKey;
			set
			{
				Statement.SplitByColumnFieldKey = value;
				// Passing an empty property name reports that every property changed, so bindings
				// to StatementName and ConfigDescription also refresh.
				RaisePropertyChanged(string.Empty);
			}
		}

		public bool SkipIfNoData
		{
			get => Statement.SkipIfNoData;
			set
			{
				Statement.SkipIfNoData = value;
				RaisePropertyChanged(string.Empty);
			}
		}

		public UploadQuery UploadQuery
		{
			get => Statement.UploadQuery;
			set
			{
				Statement.UploadQuery = value;
				// Choosing a query copies its title into Title; setting null keeps the title that
				// was already there.
				if (value != null)
					Title = value.Title;
				RaisePropertyChanged(string.Empty);
			}
		}

		public override string InspectorTitle => StatementName;

		/// <summary>
		/// Each read builds a new description, and ConfigDescription below does the same.
		/// </summary>
		public override string StatementName => GetDescription().Name;

		public override string ConfigDescription => GetDescription().Configuration;


		public override Statement GetStatement() => Statement;

	}
}
