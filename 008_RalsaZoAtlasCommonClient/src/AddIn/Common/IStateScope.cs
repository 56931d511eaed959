using System;

namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    /// <summary>
    /// A host state (busy, events disabled) that lasts until disposed.
    /// </summary>
    public interface IStateScope : IDisposable
    {
    }
}
