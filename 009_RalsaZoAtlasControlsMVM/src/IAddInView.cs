/*
 * UI services for the add-in: message boxes, error and info messages, file and folder dialogs,
 * popups, control picking, progress dialogs, rendering a project to an image, a busy cursor and
 * the UI dispatcher. The dialog methods return file system info objects for the user's choice.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;

namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IAddInView
	{
		void ShowErrorMessage(string message, params Exception[] exceptions);

		void ShowInfoMessage(string message);

		Dispatcher GetDispatcher();

		/// <summary>
		/// BatchStatementExecutionHost calls this with the message before the title, matching this
		/// parameter order.
		/// </summary>
		MessageBoxResult ShowMessage(string message, string title, MessageBoxButton button, MessageBoxImage icon);

		FileInfo ShowSaveDialog(string title, string extension);

		FileInfo ShowSaveDialog(string title, string extension, string fileName);

		FileInfo ShowOpenDialog(string title, string extension);

		FileInfo[] ShowOpenDialogMultiFiles(string title, string extension);

		DirectoryInfo ShowPickFolderDialog(string title);

		void ShowPopup(ShowDialogParameter parameter);
		

		void ShowPickControlDialog(PickControlViewModel viewModel);
		
		void ShowProgressDialog(object progressViewModel, Action action);
		
		Image RenderProject(Project project);

		/// <summary>
		/// The cursor stays busy until the returned object is disposed.
		/// </summary>
		IDisposable CreateBusyCursor();

		void EnsureSynchronizationContext();
		
		/// <summary>
		/// Unlike ShowErrorMessage, this returns a string to the caller.
		/// </summary>
		string LogError(string message, params Exception[] exceptions);
	}
}
