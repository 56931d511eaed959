/*
 * Reads well-known metadata attributes from entities, fields and relations by key, returning null
 * instead of throwing when a key is absent. The Mandatory attribute becomes a bool through a
 * lenient parser and defaults to false.
 */
using System;
using RalsaZo.Atlas.Common.Metadata;

namespace RalsaZo.Atlas.Controls.MVM
{
    public static class EntityExtension
    {
        /// <summary>
        /// TryGetValue leaves the out value null when the key is missing, so every getter here
        /// returns null in that case rather than an empty string.
        /// </summary>
        public static string GetName(this Entity entity)
        {
            string value;
            entity.Attributes.TryGetValue("Name", out value);

            return value;
        }

        public static string GetLabel(this Entity entity)
        {
            string value;
            entity.Attributes.TryGetValue("Label", out value);

            return value;
        }

        public static string GetName(this IEntityField entity)
        {
            string value;
            entity.Attributes.TryGetValue("Name", out value);

            return value;
        }

        public static string GetLabel(this IEntityField entity)
        {
            string value;
            entity.Attributes.TryGetValue("Label", out value);

            return value;
        }

        public static string GetRelationName(this EntityRelation relation)
        {
            string value;
            relation.Attributes.TryGetValue("Name", out value);

            return value;
        }

        public static string GetRelationTableName(this EntityRelation relation)
        {
            string value;
            relation.Attributes.TryGetValue("Table", out value);

            return value;
        }

        /// <summary>
        /// A missing attribute, an empty value or text the parser rejects all yield false, so only
        /// recognised true values mark a field mandatory. This overload extends EntityField, not
        /// IEntityField.
        /// </summary>
        public static bool GetIsMandatory(this EntityField entity)
        {
            string value;
            bool valueBool = false ;
            if (entity.Attributes.TryGetValue("Mandatory", out value))
            {
                if (!EntityExtension.TryParseBool(value, out valueBool))
                {
                    valueBool = false;
                };
            }
            return valueBool;
        }

        /// <summary>
        /// Tries the standard Boolean parser first, then yes or no ignoring case under the
        /// invariant culture. For example, Yes gives true and succeeds, No gives false and
        /// succeeds, and maybe fails with value false. Null or empty input fails immediately.
        /// </summary>
        public static bool TryParseBool(string str, out bool value)
        {
            if (string.IsNullOrEmpty(str))
            {
                value = false;
                return false;
            }
            bool result = bool.TryParse(str, out value);
            if (!result)
            {
                StringComparison ignoreCase = StringComparison.InvariantCultureIgnoreCase;
                if ("yes".Equals(str, ignoreCase))
                {
                    value = true;
                    result = true;
                }
                else if ("no".Equals(str, ignoreCase))
                {
                    value = false;
                    result = true;
                }
            }
            return result;

        }
    }
}
