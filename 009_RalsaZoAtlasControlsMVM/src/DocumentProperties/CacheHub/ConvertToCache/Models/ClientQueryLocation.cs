/*
 * Names where a client query lives, using a title that is set at construction and cannot change
 * afterwards.
 */
namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.CacheHub.ConvertToCache.Models
{
    public class ClientQueryLocation
    {
        public string Title { get; }

        public ClientQueryLocation(string title)
        {
            Title = title;
        }
    }
}
