/*
 * Document-side operations that the controller relies on: control navigation from the base
 * interface, selection and control text, range picking, and writing text content. It also provides
 * a busy flag, a busy scope and events for value, selection, document-open and snippet-drop
 * changes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn;
using RalsaZo.Atlas.CommonClient.AddIn.Common;

namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IAddInCore : IControlNavigation
	{
		TaskScheduler GetUIScheduler();
		object GetActiveSelection();
		string GetControlText(object control);
		bool IsSameNamedRange(string address1, string address2);
		string[] GetControlNames();
		ReferenceResolverBase GetReferenceResolver();
		ControlResolverBase GetControlResolver();
		string PickRange(string label, bool absoluteReference);
		event System.Action<object> ValueChanged;
		event System.Action<object> SelectionChanged;
		event System.Action DocumentOpened;
		void InsertField(string name);
		bool ContentNameExists(string contentName);
		void SetTextContent(string controlName, string text);
		void RenameControlName(string oldName, string newName);
		IAddInDocument ActiveDocument { get; }
		bool IsBusy { get; set; }
		event System.Action<IDropInfo> DropSnippet;
        /// <summary>
        /// Both batch hosts shown here wrap this call, and whoever receives the scope must dispose
        /// it.
        /// </summary>
        IStateScope BusyAndDisableEventsScope();
		List<string> GetSheetNames();
		string GetActiveDocumentFilename();
	}
}
