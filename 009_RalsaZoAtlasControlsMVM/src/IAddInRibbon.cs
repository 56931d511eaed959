/*
 * Exposes each ribbon command as an IAddInButton, so code can enable, hide or trigger a command
 * without using the host's ribbon types. Load sets the title and applies license capabilities of
 * the same type as the controller's LicenseCapabilities.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IAddInRibbon
	{
		IAddInButton New { get; }
		IAddInButton Snippets { get; }
		IAddInButton CopySnippet { get; }
		IAddInButton PasteSnippet { get; }
		IAddInButton OpenSnippet { get; }
		IAddInButton ManageWorkspaces { get; }
		IAddInButton ManageSnippets { get; }
		IAddInButton DataInspector { get; }
		IAddInButton FilterInspector { get; }
		IAddInButton StyleInspector { get; }
		IAddInButton Label { get; }
		IAddInButton Upload { get; }
		IAddInButton Batch { get; }
		IAddInButton Refresh { get; }
		IAddInButton RefreshAll { get; }
		IAddInButton RefreshSelection { get; }
		IAddInButton RefreshReports { get; }
		IAddInButton RefreshCaches { get; }
		IAddInButton RefreshFormulasUdf { get; }
		IAddInButton RefreshFormulasNative { get; }
		IAddInButton RefreshFormulas { get; }
		IAddInButton Parameters { get; }
		IAddInButton Navigation { get; }
		IAddInButton CacheList { get; }
		IAddInButton ValidateConnections { get; }
		IAddInButton FindFirstDataSource { get; }
		IAddInButton RemapDataSource { get; }
		IAddInButton RemapWorkbook { get; }
		IAddInButton EditOptions { get; }

		void Load(string title, LicTypeAccessVisibility capabilities);
	}
}
