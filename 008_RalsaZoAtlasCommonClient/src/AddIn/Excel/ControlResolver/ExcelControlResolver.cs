/*
 * Parses the control name as an Excel-form reference and, when it parses, asks the host for its
 * cell values; a name that does not parse, or that the host reports as missing (null), leaves the
 * result unresolved.
 */
using RalsaZo.Atlas.CommonClient.AddIn.Common;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.ControlResolver
{
    /// <summary>
    /// Resolves a reference written in Excel form (name, Table.Column, [@Column]) to cell values.
    /// </summary>
    public class ExcelControlResolver : ControlResolverBase
    {
        public ExcelControlResolver(IExcelControlResolverHost host)
        {
            Host = host;
        }

        private IExcelControlResolverHost Host { get; }

        public override ResolveControlResult Resolve(ResolveControlParameter parameter)
        {
            var result = new ResolveControlResult();
            var reference = AtlasReference.ParseExcel(parameter.ControlName);
            var values = reference == null ? null : Host.GetValues(reference, parameter.IsFormatted);
            if (values != null)
            {
                result.IsResolved = true;
                // An existence check still reads the values but does not assign them to the
                // result.
                if (!parameter.IsCheckExistOnly) result.Values = values;
            }
            return result;
        }
    }
}
