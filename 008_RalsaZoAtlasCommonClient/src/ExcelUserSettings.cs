/*
 * Stores the user's Excel formula defaults. New instances default to multi-threaded formulas.
 */
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class ExcelUserSettings
    {
        /// <summary>
        /// True unless the user setting turns it off.
        /// </summary>
        [DataMember]
        public bool DefaultFormulaIsMultiThreaded { get; set; } = true;

        [DataMember]
        public FormulaInsertMethod DefaultFormulaInsertMethod { get; set; }
    }
}
