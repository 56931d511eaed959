/*
 * String helpers for Excel formula text: quoting and unquoting string literals, telling a whole
 * quoted literal apart from other text, and formatting in the invariant culture.
 */
using System;
using System.Globalization;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser
{
    public static class Extension
    {
        public static string ResolveText(this string rawText)
        {
            // Non-literal text becomes a formula by gaining "=", so A1 gives =A1. A literal such
            // as "a""b" unescapes to a"b. A null input throws.
            if (rawText.IsFullText() == false)
            {
                return "=" + rawText;
            }

            return rawText.UnescapeFullText();
        }

        public static string FormatString(this FormattableString text, CultureInfo culture = null)
        {
            culture = culture ?? CultureInfo.InvariantCulture;
            return text.ToString(culture);
        }

        public static string EscapeFullText(this string value)
        {
            if (value == null)
                return string.Empty;

            // Null gives an empty string, not the empty quoted literal "".
            string innerValue = value.Replace("\"", "\"\"");
            return ("\"" + innerValue + "\"");
        }

        private static string UnescapeFullText(this string fullText)
        {
            return fullText.Substring(1, fullText.Length - 2).Replace("\"\"", "\"");
        }

        private static bool IsFullText(this string rawText)
        {
            bool isFullText = false;
            // The empty literal "" has no inner characters and counts as full text.
            if (rawText.Length >= 2 && rawText[0] == '"' && rawText[rawText.Length - 1] == '"')
            {
                isFullText = true;
                int end = rawText.Length - 1;
                // Starts and ends with a quote, now check if there are any quotes embedded in the text
                for (int i = 1; i < end; ++i)
                {
                    if (rawText[i] == '"')
                    {
                        // A quote counts as escaped only if another quote follows it before the
                        // closing one. So "a"b" fails at the inner quote, while "a""" passes and
                        // unescapes to a".
                        if (i + 1 < end && rawText[i + 1] == '"')
                        {
                            i++; // Skip over the next one
                        }
                        else
                        {
                            isFullText = false;
                            break; // found an un-escaped quote
                        }
                    }
                }
            }

            return isFullText;
        }
    }
}
