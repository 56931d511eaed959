/*
 * Common shape of an output field: server and master query identifiers, names and labels, style
 * properties, a numeric flag and context queries, plus a callback that gives an
 * UploadValueViewModel's index.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    public interface IOutputField
    {
        /// <summary>
        /// The Id and VmId come in pairs, for both the server query and the master query.
        /// </summary>
        Guid ServerQueryId { get; set; }
        Guid ServerQueryVmId { get; set; }

        Guid MasterQueryId { get; set; }
        Guid MasterQueryVmId { get; set; }

        /// <summary>
        /// reflects view model index in OriginalQueryVM like Field[3];
        /// We will use it for quick retreiving Parent QVM in the  special case when QVM's parent is SPQVM
        /// and SPQVM id can be |Children|.
        /// </summary>
        int MasterQueryIndex { get; set; }

        string Name { get; }
        string DisplayLabel { get; }
        /// <summary>
        /// CustomDisplayLabel and CustomLabel are settable, while Name and DisplayLabel are
        /// read-only.
        /// </summary>
        string CustomDisplayLabel { get; set; }
        string CustomLabel { get; set; }

        StyleFieldProperties StyleProperties { get; set; }
        bool IsNumeric { get; }

        List<Dataview> ContextQueries { get; set; }
    }

    public interface IUploadValueViewModelCallback
    {
        int GetIndex(UploadValueViewModel value);
    }
}
