/*
 * Expands {name} placeholders in text. Each name is looked up first as a variable through the
 * supplied delegate and otherwise as a control through the resolver, and the resolved text values
 * are spliced in. An unresolved name either throws or leaves the text as it is, depending on
 * throwOnError. FormatTextExpression builds the placeholder form that the pattern recognises.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using RalsaZo.Atlas.CommonClient.AddIn.Common;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchOperations
{
    /// <summary>
    /// Try-pattern lookup: returns true and sets value when the name is a known variable.
    /// </summary>
    public delegate bool TryGetVariableDelegate(string variableName, out object value);

    public class StatementExpressionResolver
    {
        public StatementExpressionResolver(ControlResolverBase resolver, TryGetVariableDelegate tryGetVariable)
        {
            Resolver = resolver;
            TryGetVariable = tryGetVariable;
        }

        public string Resolve(string text)
        {
            // This overload throws on the first placeholder that cannot be resolved.
            return ResolveTextExpression(text, throwOnError: true);
        }

        public string Resolve(string text, bool throwOnError)
        {
            return ResolveTextExpression(text, throwOnError);
        }

        private ControlResolverBase Resolver { get; }

        /// <summary>
        /// When not throwing, it returns the current text unchanged, so the placeholder stays
        /// literal and the remaining matches to its left are still processed.
        /// </summary>
        private string OnReferenceNotFound(string originalText, string expression,
            bool throwOnError)
        {
            if (throwOnError)
            {
                throw new Exception("Failed to resolve '" + originalText + "' ('" + expression +
                                    "').");
            }

            return originalText;
        }

        private string ResolveTextExpression(string text, bool throwOnError)
        {
            if (text == null)
            {
                return null;
            }

            // Matches a brace, one or more characters other than a closing brace, then a closing
            // brace. "{}" is not matched, and "{a{b}" yields the name "a{b".
            MatchCollection matches = Regex.Matches(text, @"\{(?<var>[^\}]+)\}");
            if (matches.Count > 0)
            {
                // Works from the last match to the first, so a replacement of a different length
                // never shifts the indexes of the earlier matches. With "{x} and {y}", y is
                // replaced first.
                foreach (Match m in ((IEnumerable) matches).Cast<Match>()
                             .OrderByDescending(m => m.Index))
                {
                    int start = m.Index;
                    int length = m.Length;
                    string expression = m.Groups["var"].Value;

                    // can be either a variable or a control name
                    ResolveControlResult resolveResult = ResolveReference(expression);
                    if (!resolveResult.IsResolved)
                    {
                        text = OnReferenceNotFound(text, expression, throwOnError);
                    }
                    else
                    {
                        text = text.Substring(0, start)
                               + resolveResult.GetTextValues()
                               + text.Substring(start + length);
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// A variable wins over a control with the same name; the control resolver is only asked
        /// when the variable lookup fails.
        /// </summary>
        private ResolveControlResult ResolveReference(string expression)
        {
            ResolveControlResult resolveResult = ResolveVariable(expression);

            if (resolveResult.IsResolved)
            {
                return resolveResult;
            }

            // if not Variable then this controls the control name

            resolveResult = ResolveControlName(expression);
            return resolveResult;
        }

        private ResolveControlResult ResolveVariable(string text)
        {
            // compatibility with Excel expression
            if (text.StartsWith("="))
            {
                text = text.Substring(1);
            }

            if (TryGetVariable.Invoke(text, out object varValue))
            {
                return new ResolveControlResult
                           {IsResolved = true, Values = {varValue}};
            }
            else
            {
                // variable is not available at the time of resolving this statement.
                return new ResolveControlResult {IsResolved = false};
            }
        }

        private TryGetVariableDelegate TryGetVariable { get; set; }

        private ResolveControlResult ResolveControlName(string expression)
        {
            ResolveControlParameter parameter = new ResolveControlParameter(expression, false, true, false);
            return Resolver.Resolve(parameter);
        }

        /// <summary>
        /// Example: "Total" becomes "{Total}", which the placeholder pattern then matches.
        /// </summary>
        public static string FormatTextExpression(string text)
        {
            return "{" + text + "}";
        }
    }
}
