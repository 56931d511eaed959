/*
 * Drill-down context levels with explicit values, from None at 0 to Name at 5.
 */
namespace RalsaZo.Atlas.Controls.MVM.DrillDown
{
	public enum ContextLevel
	{
		None = 0,
		Default = 1,
		Query = 2,
		Column = 3,
		Series = 4,
		Name = 5
	}
}
