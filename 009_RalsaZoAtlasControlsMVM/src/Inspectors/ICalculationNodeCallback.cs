/*
 * Lets a calculation node ask its owner to remove or edit it, and reports whether the query is the
 * primary master.
 */
namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
	public interface ICalculationNodeCallback
	{
		void RemoveField(CalculationNode calculationNode);
		void OnEditCalculatedField(CalculationNode calculationNode);
		IAtlasController Atlas { get; }

		bool IsPrimaryMasterQuery { get; }
	}
}
