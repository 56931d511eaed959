/*
 * Host for parameter editing: CanRenameParameter checks a proposed name, OnRenameParameter applies
 * it, and SaveParameter stores the parameter, with controller access.
 */
namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.Parameters
{
	public interface IEditParameterCallback
	{
		IAtlasController Atlas { get; }
		bool CanRenameParameter(ParameterViewModel parameter, string newName);

		void OnRenameParameter(ParameterViewModel parameter, string newName);
		void SaveParameter(ParameterViewModel parameter);
	}
}
