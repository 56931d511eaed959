/*
 * Base for a place where a client query is stored, letting callers read, replace, delete or
 * highlight that query while each subclass does the actual work. Update and Delete together act at
 * most once per source: the first one that gets through sets IsModified, and after that updates,
 * deletes and highlights do nothing. Update ignores a null query without marking the source.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.CacheHub.ConvertToCache.Models
{
    public abstract class ClientQuerySourceBase
    {
        #region Protected Constructors

        protected ClientQuerySourceBase(string title, ClientQueryLocation location)
        {
            Title = title;
            Location = location;
        }

        #endregion Protected Constructors

        #region Public Methods

        public abstract ClientQuery GetQuery();

        public void Update(ClientQuery query)
        {
            if (query == null) { return; }
            if (IsModified) { return; }
            IsModified = true;
            InternalUpdate(query);
        }

        public void Delete()
        {
            if (IsModified) { return; }
            IsModified = true;
            InternalDelete();
        }

        public void Highlight()
        {
            if (IsModified) { return; }
            InternalHighlight();
        }

        #endregion Public Methods

        #region Protected Methods

        protected abstract void InternalUpdate(ClientQuery query);

        protected abstract void InternalHighlight();

        protected abstract void InternalDelete();

        #endregion Protected Methods

        #region Public Properties

        public string Title { get; }

        public ClientQueryLocation Location { get; }

        /// <summary>
        /// The setter is public, so clearing the flag lets another update or delete run.
        /// </summary>
        public bool IsModified { get; set; }

        #endregion Public Properties
    }
}
