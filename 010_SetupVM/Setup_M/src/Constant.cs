/*
 * Gives the setup its default install folder, which Setup starts from before an earlier install's
 * ini can replace it.
 */
using System;
using System.IO;
using RalsaZo.Atlas.Common.PCL;

namespace Setup_M
{
    /// <summary>
    /// The path is recomputed on every read, so it follows the running machine's Program Files
    /// folder.
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// Default install folder: Program Files\company\product.
        /// </summary>
        public static string DestinationFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            Constants.IO.COMPANY_FOLDER_NAME, Constants.IO.PRODUCT_FOLDER_NAME);
    }
}
