/*
 * Client-side WCF proxy for IAtlasServerService, whose operations mostly take a session Guid
 * instead of a connection name. Each operation passes its arguments to ClientBase.Channel and
 * returns the reply unchanged, so exceptions and faults reach the caller directly. Logon turns a
 * LogonCredential into a Session, but this class stores no session Guid, so callers supply one on
 * every session-bound call, including LogoffService. The extra Name property and the four-argument
 * constructor let a caller attach a label to an instance, which ResilientProxy does not use
 * because it creates proxies through the two-argument constructor.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Contracts.Contract;

namespace RalsaZo.Atlas.Contracts.Proxy
{
    public class AtlasServerServiceClient : ClientBase<IAtlasServerService>, IAtlasServerService
    {
        /// <summary>
        /// A caller-assigned label; nothing in this class reads it, and it stays null unless the
        /// four-argument constructor or a caller sets it.
        /// </summary>
        public string Name { get; set; }

        public AtlasServerServiceClient()
        {
        }

        public AtlasServerServiceClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public AtlasServerServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Same as the binding-and-address constructor, and also records the label in Name.
        /// </summary>
        public AtlasServerServiceClient(Binding binding, EndpointAddress remoteAddress, string name) : base(binding,
                remoteAddress)
        {
            Name = name;
        }

        public List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            return Channel.EntityList(sessionId, refresh);
        }

        public List<Entity> EnumList(Guid sessionId)
        {
            return Channel.EnumList(sessionId);
        }

        public List<Entity> ExtendedDataTypesList(Guid sessionId)
        {
            return Channel.ExtendedDataTypesList(sessionId);
        }

        public Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            return Channel.Entity(sessionId, tableName, refresh);
        }

        public Entity Enum(Guid sessionId, int enumId)
        {
            return Channel.Enum(sessionId, enumId);
        }

        public Entity ExtendedDataType(Guid sessionId, int edtId)
        {
            return Channel.ExtendedDataType(sessionId, edtId);
        }

        public Entity View(Guid sessionId, string viewName, bool refresh)
        {
            return Channel.View(sessionId, viewName, refresh);
        }

        public Entity MainTable(Guid sessionId, string tableName, string fieldName)
        {
            return Channel.MainTable(sessionId, tableName, fieldName);
        }

        public int EnumNameToId(Guid sessionId, string enumName)
        {
            return Channel.EnumNameToId(sessionId, enumName);
        }

        public int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            return Channel.EnumValueNameToId(sessionId, enumName, enumValueName);
        }

        public int TypeNameToId(Guid sessionId, string typeName)
        {
            return Channel.TypeNameToId(sessionId, typeName);
        }

        public Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            return Channel.LabelSearch(sessionId, language, searchCriteria);
        }

        /// <summary>
        /// Sends the credential and returns the Session built by the server; no session data is
        /// kept on this proxy.
        /// </summary>
        public Session Logon(LogonCredential logonCredential)
        {
            return Channel.Logon(logonCredential);
        }

        /// <summary>
        /// Takes the session Guid to end on the server; the channel itself stays open and still
        /// needs closing by the owner.
        /// </summary>
        public void LogoffService(Guid sessionId)
        {
            Channel.LogoffService(sessionId);
        }

        public Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language)
        {
            return Channel.GetLabelsByLanguage(sessionId, labelIdentifier, language);
        }

        public string GetDefaultLanguageCode(Guid sessionId)
        {
            return Channel.GetDefaultLanguageCode(sessionId);
        }

        public string CompanyDefaultGet(Guid sessionId)
        {
            return Channel.CompanyDefaultGet(sessionId);
        }

        /// <summary>
        /// IServerQuery is an interface, so the concrete query object must be a type the contract's
        /// serializer accepts.
        /// </summary>
        public IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            return Channel.RunQuery(sessionId, query);
        }

        public List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList)
        {
            return Channel.UploadData(sessionId, dataList);
        }

        /// <summary>
        /// SharedDataPath, SaveServerCache and GetDataPlatform take no session Guid, so they can be
        /// called on an open channel before any Logon.
        /// </summary>
        public string SharedDataPath()
        {
            return Channel.SharedDataPath();
        }

        public IQueryResult GetDateInterval(Guid sessionId, string dataareaId)
        {
            return Channel.GetDateInterval(sessionId, dataareaId);
        }

        public IQueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataAreaId, DateTime systemDate)
        {
            return Channel.GetDateIntervalWithNewSystemDate(sessionId, dataAreaId, systemDate);
        }

        public DateTime GetSystemDate(Guid sessionId)
        {
            return Channel.GetSystemDate(sessionId);
        }

        public void SetSystemDate(Guid sessionId, DateTime systemDate)
        {
            Channel.SetSystemDate(sessionId, systemDate);
        }

        public void SaveServerCache()
        {
            Channel.SaveServerCache();
        }

        /// <summary>
        /// Unlike the client service, which asks per connection name, this operation takes no
        /// argument and returns one DataPlatform for the server.
        /// </summary>
        public DataPlatform GetDataPlatform()
        {
            return Channel.GetDataPlatform();
        }
    }
}
