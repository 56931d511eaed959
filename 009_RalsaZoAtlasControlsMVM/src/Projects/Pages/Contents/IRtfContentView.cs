/*
 * Rich-text actions a view exposes: hyperlink and bookmark commands, image insertion, and indent
 * and unindent.
 */
using System.Windows.Input;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
	public interface IRtfContentView
	{
		ICommand InsertHyperlinkCommand { get; }
		ICommand ManageBookmarksCommand { get; }

		void InsertImage();
		void Indent();
		void Unindent();
	}
}
