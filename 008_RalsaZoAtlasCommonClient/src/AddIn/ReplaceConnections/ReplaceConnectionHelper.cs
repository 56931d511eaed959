/*
 * Decides whether a parsed formula's connection may be replaced: single-cell formulas always may,
 * and labels may only when their single connection passes the label check.
 */
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser;

namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    public static class ReplaceConnectionHelper
    {
        public static bool CanReplaceFormulaConnection(IAtlasFormulaParseResult parsed)
        {
            if (parsed.Formula.IsSingleCell)
            {
                return true;
            }

            // For Label, only if it's present connection
            return parsed.Formula.IsLabel && LabelPresentation.CanReplaceConnection(parsed.Formula.GetSingleCellConnections().Single());
        }
    }
}
