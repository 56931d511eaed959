/*
 * Query source identified by a query id, which is also passed to the base as its title, that hands
 * every operation to a callback object given at construction. Through the base class guards,
 * OnUpdate and OnDelete run at most once between them, and OnHighlight is skipped once the source
 * is modified. OnGetQuery is called directly with no guard. Each callback method receives this
 * source, so the callback can find the matching part through QueryId.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.CacheHub.ConvertToCache.Models
{
    public class QuerySourceXmlPart : ClientQuerySourceBase
    {
        #region Public Constructors

        public QuerySourceXmlPart(string queryId, ClientQueryLocation location, ICallback callback)
            : base(queryId, location)
        {
            QueryId = queryId;
            Callback = callback;
        }

        #endregion Public Constructors

        #region Public Properties

        public string QueryId { get; }
        /// <summary>
        /// Every override calls it without a null check, so a callback must be supplied.
        /// </summary>
        private ICallback Callback { get; }

        #endregion Public Properties

        #region Public Methods

        public override ClientQuery GetQuery()
        {
            return Callback.OnGetQuery(this);
        }

        #endregion Public Methods

        #region Protected Methods

        protected override void InternalUpdate(ClientQuery query)
        {
            Callback.OnUpdate(this, query);
        }

        protected override void InternalHighlight()
        {
            Callback.OnHighlight(this);
        }

        protected override void InternalDelete()
        {
            Callback.OnDelete(this);
        }

        #endregion Protected Methods

        #region Nested Types

        public interface ICallback
        {
            #region Public Methods

            ClientQuery OnGetQuery(QuerySourceXmlPart querySource);
            void OnUpdate(QuerySourceXmlPart querySource, ClientQuery query);
            void OnDelete(QuerySourceXmlPart querySource);
            void OnHighlight(QuerySourceXmlPart querySource);

            #endregion Public Methods
        }

        #endregion Nested Types
    }
}
