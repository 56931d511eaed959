/*
 * Contracts for picking a reference-query snippet and for picking a value, each delivering its
 * result through an Action callback rather than a return value.
 */
using System;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField
{
    public interface IEditReferenceQueryCallback
    {
        void PickReferenceFieldSnippet(Action<AtlasSnippet> snippetSelected);
    }

    public delegate void PickValueDelegate(string title, bool absoluteReference, Action<string> pickCallback);    
}
