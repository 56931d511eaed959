/*
 * Names the attributes a query can carry, such as paging, record limit, insert and delete
 * switches, and success or failure calls. IMasterQuery and IServerQuery key their Attributes
 * dictionaries by this enum and hold each value as a string.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum AtlasQueryAttributeName
    {
        DataAreaId,

        Id,

        Language,

        Property,

        RecordLimit,

        SysValue,

        CacheName,

        ReturnValue,

        ReturnField,

        DisableValidation,

        PageStartIndex,

        PageLimit,

        AtomicTransaction,

        InsertChildRecordsFirst,

        IgnoreIfRecordExist,

        DoInsert,

        DoDelete,

        DataAreaId_Ref,

        CrossCompany,

        SuccessMethodCall,

        FailureMethodCall,

        CacheConnectionName,

        EnergyUnitField,

        VolumeUnitField,

        WeightUnitField,

        MasterItemAsQueryResult
    }
}
