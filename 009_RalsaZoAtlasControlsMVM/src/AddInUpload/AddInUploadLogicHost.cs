/*
 * Gives the upload logic access to the add-in core, entity metadata and the service client.
 * UploadData sends rows through the client inside a scope that swaps the WCF channel's operation
 * timeout for the configured upload timeout and puts the old value back when the scope is
 * disposed. The scope only works with a ClientServiceResilientProxy and throws for any other
 * client, so an upload through another client type fails before anything is sent.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using RalsaZo.Atlas.Client.Shared.Proxy;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using RalsaZo.Atlas.Contracts.Contract;
using RalsaZo.Atlas.Contracts.Proxy;

namespace RalsaZo.Atlas.Controls.MVM.AddInUpload
{
	public class AddInUploadLogicHost : IAddInUploadLogicHost
	{
		public AddInUploadLogicHost(IAtlasController atlas)
		{
			Atlas = atlas;
			Core = Atlas.Core;
		}

		private IAddInCore Core { get; }

		private IAtlasController Atlas { get; }

		/// <summary>
		/// The client is read from the controller on each call instead of being cached.
		/// </summary>
		private IAtlasClientService GetClient() => Atlas.Client;
		
		IDisposable IAddInUploadLogicHost.CreateAddInBusyScope()
		{
			return Core.BusyAndDisableEventsScope();
		}

		void IAddInUploadLogicHost.SetTextContent(string controlName, string text)
		{
			Core.SetTextContent(controlName, text);
		}

		Entity IAddInUploadLogicHost.EntityByName(string connectionName, string tableName)
		{
			return Atlas.EntityByName(connectionName, tableName);
		}

		string IAddInUploadLogicHost.ResolveUploadTemplate(UploadQuery uploadQuery, List<IQueryResult> uploadData, List<TransactionLog> uploadTransactionLogs)
		{
			// A new consolidation host is created for each call, wrapping the same controller.
			var serviceHost = new UploadDataConsolidationAddInHost(Atlas);
			return CommonClient.AddIn.Upload.UploadDataConsolidation.ResolveUploadTemplate(uploadQuery, uploadData, uploadTransactionLogs, serviceHost);
		}

		bool IAddInUploadLogicHost.IsConnectionExists(string connectionName)
		{
			var client = GetClient();
			var dataConnection = client.GetDataConnection(connectionName);
			// A connection counts as existing exactly when the lookup returns a non-null value.
			return dataConnection != null;
		}

		public IList<TransactionLog> UploadData(UploadQuery uploadQuery, List<IQueryResult> uploadData)
		{
			var client = GetClient();
			// The using block makes sure the original timeout is restored even when the upload
			// throws.
			using (CreateClientUploadTimeOutScope(client))
			{
				return client.UploadData(uploadData);
			}
		}

		private IDisposable CreateClientUploadTimeOutScope(IAtlasClientService client)
		{
			// The timeout is read from the current connection settings for each upload.
			var uploadTimeout = client.GetConnectionSettings().UploadTimeout;
			return new ModifyClientOperationTimeOutScope(client, uploadTimeout);
			
		}
	}

	public sealed class ModifyClientOperationTimeOutScope : IDisposable
	{
		public ModifyClientOperationTimeOutScope(IAtlasClientService client, TimeSpan operationTimeout)
		{
			ClientProxy = client as ClientServiceResilientProxy;
			if (ClientProxy == null)
			{
				throw new Exception("Expect client to be of type 'ClientServiceResilientProxy'.");
			}

			// The current value is captured before it is overwritten so that Dispose can restore
			// it.
			InitialTimeOut = ClientProxy.Proxy.InnerChannel.OperationTimeout;
			ClientProxy.Proxy.InnerChannel.OperationTimeout = operationTimeout;
		}

		private ClientServiceResilientProxy ClientProxy { get; }

		private TimeSpan? InitialTimeOut { get; }

		/// <summary>
		/// This restores the timeout captured at construction: a channel set to one minute, raised
		/// to ten minutes for an upload, goes back to one minute.
		/// </summary>
		public void Dispose()
		{
			if (InitialTimeOut.HasValue)
				ClientProxy.Proxy.InnerChannel.OperationTimeout = InitialTimeOut.Value;
		}
	}
}
