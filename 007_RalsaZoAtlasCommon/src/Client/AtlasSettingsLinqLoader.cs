/*
 * Static helpers that read one typed value from a named child of a given XElement, for subclasses
 * to call with a parent node and an element name. Each Load method returns the caller's default
 * only when the child element is absent. A present element is always parsed. A parse failure is
 * wrapped in a new Exception whose message names the element and whose inner exception is the
 * original error. Query types are the exception to this: they never throw on bad text.
 */
using System;
using System.Xml.Linq;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common.Client
{
    public class AtlasSettingsLinqLoader
    {
        //*===========

        //********
        protected static QueryType LoadQueryType(XElement node, string name, QueryType defaultValue)
        {
            try
            {
                var retValue = defaultValue;

                var typeElement = node.Element(name);
                if (typeElement != null)
                {
                    // A present element goes through GetQueryType, so the caller's default is
                    // replaced even when the text does not parse.
                    retValue = GetQueryType(typeElement.Value);
                }
                return retValue;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Failed while attempting to load querytype element '{0}': {1}", name, e.Message), e);
            }
        }

        //********
        protected static QueryType GetQueryType(string value)
        {
            // The parse ignores case, so "select" and "SELECT" give the same member. When it
            // fails, retValue holds default(QueryType), the enum's zero value, which is returned
            // rather than any caller-supplied default.
            Enum.TryParse<QueryType>(value, true, out var retValue);
            return retValue;
        }

        //********
        protected static int LoadInteger(XElement node, string name, int defaultValue)
        {
            try
            {
                var integerElement = node.Element(name);
                // int.Parse throws on text such as "12a" or "99999999999", and the catch below
                // wraps that error.
                return integerElement != null ? int.Parse(integerElement.Value) : defaultValue;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Failed while attempting to load integer element '{0}': {1}", name, e.Message), e);
            }
        }

        //********
        protected static string LoadString(XElement node, string name, string defaultValue)
        {
            try
            {
                var stringElement = node.Element(name);
                // An element that is present but empty returns "" rather than defaultValue.
                return stringElement != null ? stringElement.Value : defaultValue;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Failed while attempting to load string element '{0}': {1}", name, e.Message), e);
            }
        }

        //********
        protected static bool LoadBoolean(XElement node, string name, bool defaultValue)
        {
            try
            {
                var booleanElement = node.Element(name);
                // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace. Text such as "1" or "yes" throws and is wrapped below.
                return booleanElement != null ? bool.Parse(booleanElement.Value) : defaultValue;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Failed while attempting to load boolean element '{0}': {1}", name, e.Message), e);
            }
        }
        //*===========
    }    //*/ class
}
