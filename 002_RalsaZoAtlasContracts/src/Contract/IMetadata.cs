/*
 * Declares WCF metadata operations for entities, enums, extended data types, views and labels,
 * each taking a Guid session id as its first argument. Entity and View take a refresh flag, and
 * EntityList here takes one too, though the client contract's EntityList does not. Name lookups
 * turn enum, enum value and type names into integer ids.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using RalsaZo.Atlas.Common.Metadata;

namespace RalsaZo.Atlas.Contracts.Contract
{
    [ServiceContract]
    public interface IMetadata
    {
        [OperationContract]
        List<Entity> EntityList(Guid sessionId, bool refresh);

        [OperationContract]
        List<Entity> EnumList(Guid sessionId);

        [OperationContract]
        List<Entity> ExtendedDataTypesList(Guid sessionId);

        [OperationContract]
        Entity Entity(Guid sessionId, string tableName, bool refresh);

        [OperationContract]
        Entity Enum(Guid sessionId, int enumId);

        [OperationContract]
        Entity ExtendedDataType(Guid sessionId, int edtId);

        [OperationContract]
        Entity View(Guid sessionId, string viewName, bool refresh);

        [OperationContract]
        Entity MainTable(Guid sessionId, string tableName, string fieldName);

        [OperationContract]
        int EnumNameToId(Guid sessionId, string enumName);

        [OperationContract]
        int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName);

        [OperationContract]
        int TypeNameToId(Guid sessionId, string typeName);

        [OperationContract]
        Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria);
    }
}
