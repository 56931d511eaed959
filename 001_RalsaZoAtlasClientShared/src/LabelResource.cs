/*
 * Gets label text from the shared client proxy and falls back to the keys themselves when the call
 * fails, so callers still get a string they can show. The single-label overload uses the stored
 * language, and the list overload without a language passes null. Failures are logged at
 * Information level and are not rethrown.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.Client.Shared.Proxy;
using RalsaZo.Atlas.Common;

namespace RalsaZo.Atlas.Client.Shared
{
    public static class LabelResource
    {
        /// <summary>
        /// The language that GetLabel(key) uses; this class only reads it.
        /// </summary>
        private static string _language = "";

        public static void Logon()
        {
        }

        public static string GetLabel(string key)
        {
            return GetLabel(key, _language);
        }

        public static string GetLabel(string key, string language)
        {
            try
            {
                // Client() with its defaults throws LoginRequiredException when the proxy is not
                // logged on; the catch below handles that, so the key comes back.
                return ClientService.Client().GetLabelByLanguage(key, language);
            }
            catch (Exception error)
            {
                AtlasEventLog.Write("Get Label failed", error, AtlasEventLog.EventType.Information);
                return key;
            }
        }


        public static Dictionary<string, string> GetLabels(string connectionName, List<string> labels, string language)
        {
            Dictionary<string,string> labelDictionary;

            try
            {
                labelDictionary = ClientService.Client().GetLabelsByLanguage(connectionName, labels, language);
            }
            catch (Exception error)
            {
                AtlasEventLog.Write("Get Labels failed", error, AtlasEventLog.EventType.Information);
                labelDictionary = new Dictionary<string, string>();
                // With labels Save and Cancel and a failed call, the result maps Save to Save and
                // Cancel to Cancel.
                foreach (var label in labels)
                {
                    // A duplicate key in labels is stored once, mapped to itself.
                    labelDictionary[label] = label;
                }
            }
            
            return labelDictionary;
        }

        public static Dictionary<string, string> GetLabels(string connectionName, List<string> labels)
        {
            
            return GetLabels(connectionName, labels,null);
        }

        public static Dictionary<string, Dictionary<string, string>> Labels
        {
            get { return _labels; }

        }

        /// <summary>
        /// This is exposed through Labels, and nothing in this class adds entries to it.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _labels = new Dictionary<string, Dictionary<string, string>>();
    }
}
