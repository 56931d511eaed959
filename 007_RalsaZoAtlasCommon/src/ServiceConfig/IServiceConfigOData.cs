/*
 * Adds OData endpoint, client, authority, resource and return URL settings, plus an upload batch
 * size, to IServiceConfig.
 */
namespace RalsaZo.Atlas.Common.ServiceConfig
{
    public interface IServiceConfigOData: IServiceConfig
    {
        string Url { get; set; }

        string ClientId { get; set; }

        string Authority { get; set; }

        string Resource { get; set; }

        string ReturnUrl { get; set; }

        int UploadBatchSize { get; set; }
    }
}
