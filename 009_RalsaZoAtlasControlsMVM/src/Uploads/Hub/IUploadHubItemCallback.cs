/*
 * Per-item actions for hub entries: copy, inspect, open the runtime screen, delete, rename to a
 * new title and preview the template, plus one shared paste command. CanDesignUpload and
 * DesignUploadVisibility let bindings gate the design features.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Hub
{
	public interface IUploadHubItemCallback
	{
		void CopySnippet(UploadHubItemViewModelBase item);
		RelayCommand PasteSnippetCommand { get; }

		void Inspect(UploadHubItemViewModelBase item);
		void Runtime(UploadHubItemViewModelBase item);
		void Delete(UploadHubItemViewModelBase item);
		void Rename(UploadHubItemViewModelBase item, string newTitle);
		void PreviewTemplate(UploadHubItemViewModelBase item);

		bool CanDesignUpload { get; }
		Visibility DesignUploadVisibility { get; }
	}
}
