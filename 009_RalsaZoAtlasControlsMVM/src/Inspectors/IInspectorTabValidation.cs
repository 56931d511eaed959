/*
 * An inspector tab exposes its title and its current validation state.
 */
namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
	public interface IInspectorTabValidation
	{
		string Title { get; }
		InspectorValidation Validation { get; }
	}
}
