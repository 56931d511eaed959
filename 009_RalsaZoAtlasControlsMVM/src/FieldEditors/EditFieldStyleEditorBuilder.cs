/*
 * Builds style-editor nodes for one output field of a query, choosing the style type from the
 * query's presentation type: report column, report group or lookup. CreateEditor is the public
 * entry point and hands off to BuildStyleEditor. Each node gets this builder as its callback, so
 * when a column group is added the node can call UpdateGroupingState, which rebuilds its
 * group-total rows from the report's current groups. The controller and query view model are held
 * for the builder's lifetime and are read both at build time and later, inside lambdas attached to
 * the node.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.FieldEditors
{
	public class EditFieldStyleEditorBuilder : EditorBuilderBase, IEditFieldStyleNodeCallback
	{
		/// <summary>
		/// Creates an instance of EditFieldStyleEditorBuilder
		/// </summary>
		/// <param name="atlas">running instance of atlas</param>
		/// <param name="queryVm">query that the output fields will be from, field names will be updated from this query on save</param>
		public EditFieldStyleEditorBuilder(IAtlasController atlas, ClientQueryVM queryVm)
		{
			Atlas = atlas;
			QueryVm = queryVm;
		}

		private IAtlasController Atlas { get; }

		private ClientQueryVM QueryVm { get; }

		/// <summary>
		/// Builds a <see cref="EditFieldStyleNode"/> from <paramref name="outputField"/> for editing
		/// </summary>
		private EditFieldStyleNode BuildStyleEditor(IOutputField outputField)
		{
			// A null field yields no editor at all.
			if (outputField == null)
			{
				return null;
			}
			// handled stays true only for report and lookup presentation types; any other type
			// falls through to return null without building a node.
			var handled = true;
			var styleType = FieldStyleType.ReportColumn;
			switch (QueryVm.Type)
			{
				case QueryPresentationType.ReportList:
				case QueryPresentationType.ReportSummary:
					{
						// Output columns are checked first, so a field that is both a column and a
						// group column is styled as ReportColumn; a field in neither throws and no
						// editor is created.
						if (QueryVm.Report.OutputColumns.Contains(outputField))
						{
							styleType = FieldStyleType.ReportColumn;
						}
						else if (QueryVm.Report.Groups.Any(g => g.Column == outputField))
						{
							styleType = FieldStyleType.ReportGroup;
						}
						else
						{
							throw new Exception("Report field not used in output columns or groupings: " + outputField.Name);
						}
						break;
					}
				case QueryPresentationType.Lookup:
					styleType = FieldStyleType.Lookup;
					break;
				default:
					{
						handled = false;
						break;
					}
			}

			if (handled)
			{
				var headerLeaf = new EditFieldStyleNode(this, Atlas, outputField);
				headerLeaf.StyleType = styleType;
				// This closure is evaluated when called, not now, so it reflects output fields
				// added or removed after the node was built.
				headerLeaf.IsFieldExists = () => QueryVm.OutputFields.Contains(outputField);

				headerLeaf.TotalAggregation = outputField.StyleProperties.TotalAggregation;

				if (styleType == FieldStyleType.ReportGroup)
				{
					CheckForGrouping(outputField, QueryVm.Report.Groups, headerLeaf);
				}
				else if (styleType == FieldStyleType.Lookup)
				{
					// The picked address is stored only when non-empty, so a cancelled pick that
					// returns null or empty leaves LookupReturnLocation unchanged.
					headerLeaf.PickLookupAction = (field) =>
					 {
						 string returnAddress = Atlas.Core.PickRange("Select return address for lookup", false);
						 if (!string.IsNullOrEmpty(returnAddress))
						 {
							 field.StyleProperties.LookupReturnLocation = returnAddress;
						 }
					 };
				}
				return headerLeaf;
			}
			return null;
		}

		/// <summary>
		/// Updates the group total settings show/hide in the style editor for <paramref name="outputField"/>
		/// </summary>
		/// <param name="outputField">the field (control) or field that is being styled</param>
		/// <param name="groups">the list of report groups to use to see if <paramref name="outputField"/> is in the groups settings</param>
		/// <param name="styleNode">the style node to be updated</param>
		private static void CheckForGrouping(IOutputField outputField, IList<NewReportGroup> groups, EditFieldStyleNode styleNode)
		{
			// Clearing first makes repeated calls rebuild the rows instead of appending
			// duplicates.
			styleNode.GroupTotals.Clear();
			if (groups.Any())
			{
				styleNode.HasReportGroup = true;
				// Groups are walked from last to first, skipping the last-declared one; with
				// groups A, B, C, rows are added for B then A. Each of these groups needs a
				// matching entry in the field's GroupTotals, since First throws otherwise.
				foreach (var reportGroup in groups.Reverse().Skip(1))
				{
					var currentGroupTotal = outputField.StyleProperties.GroupTotals.First(g => g.Group == reportGroup);
					var newNode = new FieldStyleNodeGroupTotal(reportGroup.Column.DisplayLabel, styleNode, currentGroupTotal);
					styleNode.GroupTotals.Add(newNode);
				}
			}
		}

		/// <summary>
		/// Updates the group total settings, one off updating of grouping
		/// </summary>
		/// <param name="fieldStyleNode">style node at the time a column group is added</param>
		public void UpdateGroupingState(EditFieldStyleNode fieldStyleNode)
		{
			// Goes through GetReportGroups, so a missing query or report still works and just
			// clears the rows.
			CheckForGrouping(fieldStyleNode.Info, GetReportGroups(), fieldStyleNode);
		}

		private IList<NewReportGroup> GetReportGroups()
		{
			IList<NewReportGroup> reportGroups = null;
			if (QueryVm != null && QueryVm.Report != null)
			{
				reportGroups = QueryVm.Report.Groups;
			}
			// With no query or no report this returns an empty array, so CheckForGrouping only
			// clears the group-total rows.
			return reportGroups ?? new NewReportGroup[] { };
		}

		/// <summary>
		/// Return an editor for given <paramref name="outputField"/>
		/// </summary>
		/// <param name="outputField">output column that editing will take place for</param>
		/// <returns>editor that finish editing will use for updating the field</returns>
		public EditFieldStyleNode CreateEditor(IOutputField outputField)
		{
			return BuildStyleEditor(outputField);
		}
	}
}
