/*
 * Returns formula projects as a list of Project objects.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.DocumentQueryManager
{
	public interface IFormulaDocumentQueryManager
	{
		List<Project> GetFormulaProjects();
	}
}
