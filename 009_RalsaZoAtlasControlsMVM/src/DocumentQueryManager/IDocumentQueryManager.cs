/*
 * Stores the document's saved queries, projects, upload queries, parameters and batch tasks, with
 * get, save and delete operations for each group. Queries and projects are addressed by string id,
 * upload queries are deleted by id, parameters are addressed by name, and batch tasks are deleted
 * by passing the object itself. Rename and cleanup operations work across saved queries and
 * projects.
 */
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using System;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.DocumentQueryManager
{
	public interface IDocumentQueryManager
	{
		void SaveQuery(string id, ClientQuery query);
		void DeleteQuery(string id);
		ClientQuery GetQuery(string id);
		List<ClientQuery> GetSavedQueries();

		List<ClientQuery> GetQueriesReferingTo(string controlName);

		void SaveProject(string id, Project project);
		Project GetProject(string id);
		List<Project> GetProjects();

		List<UploadQuery> GetUploadQueries();
		void SaveUploadQuery(UploadQuery query);
		void DeleteUploadQuery(string id);

		List<DocumentParameter> GetParameters();
		void DeleteParameter(string parameterName);
		void SaveParameter(DocumentParameter parameter);
		DocumentParameter GetParameter(string parameterName);

		List<BatchTask> GetBatchTasks();
		void SaveBatchTask(BatchTask task);
		void DeleteBatchTask(BatchTask task);

		void RenameSavedQuery(string oldName, string newName);
		void DeleteProject(string id);
		void RenameProjects(string oldName, string newName);
		/// <summary>
		/// The predicate gets a string key and decides whether the matching content still exists.
		/// </summary>
		void RemoveUnusedQueries(Predicate<string> isContentExist);
	}


}
