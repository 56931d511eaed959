/*
 * Two kinds of forward command in a wizard: Next or Insert.
 */
namespace RalsaZo.Atlas.Controls.MVM.Common
{
	public enum WizardNextCommandType
	{
		Next,
		Insert
	}
}
