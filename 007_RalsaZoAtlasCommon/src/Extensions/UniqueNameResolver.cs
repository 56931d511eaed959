/*
 * Produces a content name that is not yet in use by asking the ContentNameExists callback, which
 * must be set before GetUniqueContentName is called. A null or blank name becomes "AtlasContent",
 * invalid characters can be turned into underscores, and a name that is taken gets a counter
 * appended.
 */
using System;
using System.Text.RegularExpressions;

namespace RalsaZo.Atlas.Common.Extensions
{
    public class UniqueNameResolver
    {
        /// <summary>
        /// Matches any character that is not a word character; digits and underscore already count
        /// as word characters, so "My Report-1" becomes "My_Report_1".
        /// </summary>
        private static readonly Regex _invalidContentName = new Regex(@"[^\w\d_]");

        public Func<string, bool> ContentNameExists { private get; set; }

        public string GetUniqueContentName(string contentName, bool replaceInvalidChar)
        {
            contentName = contentName ?? "";
            contentName = contentName.Trim();

            if (string.IsNullOrEmpty(contentName))
            {
                contentName = "AtlasContent";
            }

            if (replaceInvalidChar)
            {
                contentName = ReplaceInvalidCharacters(contentName);
            }

            string uniqueName;
            if (ContentNameExists(contentName) == false)
            {
                uniqueName = contentName;
            }
            else
            {
                // A trailing digit is split off so the counter takes its place. The prefix is
                // greedy, so "Report12" keeps "Report1" and tries "Report11", "Report12" and so
                // on, while "Sales" becomes "Sales_" and tries "Sales_1" first.
                var match = System.Text.RegularExpressions.Regex.Match(contentName, @"^(?<Prefix>.+)(?<digit>\d+)$");
                if (match.Success)
                {
                    contentName = match.Groups["Prefix"].Value;
                }
                else
                {
                    contentName += "_"; // contentName1 will look horrible
                }

                var counter = 1;
                do
                {
                    uniqueName = string.Format(@"{0}{1}", contentName, counter++);
                }
                while (ContentNameExists(uniqueName));
            }
            return uniqueName;
        }

        public static string ReplaceInvalidCharacters(string contentName)
        {
            contentName = _invalidContentName.Replace(contentName, "_");
            return contentName;
        }
    }
}
