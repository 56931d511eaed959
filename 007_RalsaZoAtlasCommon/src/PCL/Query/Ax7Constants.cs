/*
 * Fixed names for company handling: the dataAreaId field, and the LegalEntities table with its id
 * and label fields.
 */
namespace RalsaZo.Atlas.Common.PCL.Query
{
    public static class Ax7Constants
    {
        public const string AX_DATA_AREA_ID_FIELD_NAME = "dataAreaId";

        public const string COMPANY_TABLE_NAME = "LegalEntities";

        public const string COMPANY_TABLE_NAME_FIELD_NAME = "LegalEntityId";

        public const string COMPANY_TABLE_LABEL_FIELD_NAME = "Name";
    }
}
