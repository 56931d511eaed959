/*
 * Reuses SnippetMetaDataViewModel unchanged under its own type name.
 */
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using System;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    /// <summary>
    /// Adds no members; the base class sets up the metadata editor and NextCommand.
    /// </summary>
    public class SnippetMetaDataContainerViewModel : SnippetMetaDataViewModel
    {
        public SnippetMetaDataContainerViewModel(IAtlasController atlas, AtlasSnippet snippet, Action<AtlasSnippet> completedCallback) :
            base(atlas, snippet, completedCallback)
        {
        }
    }
}
