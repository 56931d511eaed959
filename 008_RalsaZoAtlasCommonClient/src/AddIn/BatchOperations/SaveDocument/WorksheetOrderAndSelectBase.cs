using System;
using System.Collections.Generic;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchOperations.SaveDocument
{
    public abstract class WorksheetOrderAndSelectBase
    {
        /// <summary>
        /// Returns a name, which may not be the requested target.
        /// </summary>
        protected abstract string RenameSheet(string sourceName, string targetName);

        protected abstract void SelectSheetNames(List<string> sheetNames);

        protected abstract void DeleteSheetNames(List<string> sheetNames);

        /// <summary>
        /// Reorder the sheet such that it comes after 'lastSheetName'
        /// </summary>
        /// <param name="lastSheetName"></param>
        /// <param name="sheetName"></param>
        protected abstract void MoveSheetAfter(string lastSheetName, string sheetName);

        /// <summary>
        /// Each sheet name comes with an integer.
        /// </summary>
        protected abstract List<Tuple<string, int>> GetWorkbookSheetNames();
    }
}
