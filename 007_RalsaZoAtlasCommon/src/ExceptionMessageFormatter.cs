/*
 * Builds a log text from a caller's message, the base exception and the stack trace, then caps its
 * length. When the text is too long, it keeps the head and tail and puts a ".." line between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Common
{
    public class ExceptionMessageFormatter
    {
        /// <summary>
        /// Length limit; text at or above it is cut.
        /// </summary>
        private static int ExceptionDetailsMaxLength = 32766;
        public static string FormatExceptionLog(Exception ex, string customMessage)
        {
            return LengthCheck(customMessage + Environment.NewLine + ExceptionDetails(ex));
        }

        private static string ExceptionDetails(Exception ex)
        {
            List<Tuple<string, string>> properties;
            if (ex != null)
            {
                properties =
                    new List<Tuple<string, string>>
                    {
                        new Tuple<string, string>("BaseException", ex.GetBaseException().ToString()),
                        new Tuple<string, string>("StackTrace", ex.StackTrace)
                    };
            }
            else
            {
                // A null exception is reported as an "Exception: null" entry rather than throwing.
                properties = new List<Tuple<string, string>> {new Tuple<string, string>("Exception", "null")};
            }
            // Each entry is rendered as a blank line, then "Name:", then the value.
            return string.Join(Environment.NewLine,
                properties.Select(t => Environment.NewLine + t.Item1 + ":" + Environment.NewLine + t.Item2));
        }

        private static string LengthCheck(string str)
        {
            // With the limit of 32766, half is 16383: it keeps the first 16377 and last 16383
            // characters. Where NewLine is two characters, the result is exactly 32766 long.
            if (str.Length >= ExceptionDetailsMaxLength)
            {
                return str.Substring(0, ExceptionDetailsMaxLength / 2 - 6) + Environment.NewLine + ".." +
                       Environment.NewLine +
                       str.Substring(str.Length - ExceptionDetailsMaxLength / 2, ExceptionDetailsMaxLength / 2);
            }
            return str;
        }
    }
}
