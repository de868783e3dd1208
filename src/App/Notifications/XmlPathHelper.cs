/*
 * Finds a single XML node by XPath and, if the exact path finds nothing, retries once with a
 * rewritten path. In the rewrite, each regex match whose captured value holds a letter is replaced
 * by text built from BindingMetadata.Messages pieces, another captured group and the value in
 * upper case. SelectSingleNodeOrFallback calls ReplaceWithCaseVariant only after the first lookup
 * fails, and its out flag reports whether the retry produced the node.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Text.RegularExpressions;

namespace App.Notifications
{
    public static class XmlPathHelper
    {
        private const string LowercaseLetters = "abcdefghijklmnopqrstuvwxyz";
        private const string UppercaseLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Runs the exact path first and rewrites it only when that finds nothing. foundByRewrite is true only
        /// when the rewritten path found the node. Only the rewritten lookup is wrapped in try.
        /// </summary>
        public static System.Xml.XmlNode SelectSingleNodeOrFallback(System.Xml.XmlNode node, string xpath, out bool foundByRewrite)
        {
            foundByRewrite = false;
            XmlNode result = node.SelectSingleNode(xpath);
            if (result != null)
            {
                return result;
            }
            string rewrittenXpath = ReplaceWithCaseVariant(xpath);
            // If the rewrite changes nothing, because nothing matched or no match held a letter,
            // the identical second lookup is skipped.
            if (rewrittenXpath == xpath)
            {
                return null;
            }
            try
            {
                result = node.SelectSingleNode(rewrittenXpath);
            }
            catch
            {
                // Any exception from the rewritten lookup, such as an invalid expression, gives
                // null with foundByRewrite still false.
                return null;
            }
            foundByRewrite = result != null;
            return result;
        }

        internal static string ReplaceWithCaseVariant(string xpath)
        {
            return Regex.Replace(xpath,
                BindingMetadata.Messages.ldj(),
                delegate(Match match)
                {
                    string value = match.Groups[BindingMetadata.Messages.nlp()].Value;
                    // A match without letters is kept as it is, since upper-casing would not
                    // change it; a path made only of such matches rewrites to itself.
                    if (!value.Any(char.IsLetter))
                    {
                        return match.Value;
                    }
                    // The delimiter put around the upper-cased value depends on whether the value
                    // contains a double-quote character.
                    string quote = value.Contains('"') ? BindingMetadata.Messages.mki() : BindingMetadata.Messages.mcb();
                    // For example, a captured value "abc" becomes "ABC" between the chosen
                    // delimiters, after fixed pieces and the second group's text. ToUpperInvariant
                    // keeps this independent of the current culture.
                    return $"{BindingMetadata.Messages.nlq()}{match.Groups[BindingMetadata.Messages.nlr()].Value}{BindingMetadata.Messages.nls()}"
                        + $"{BindingMetadata.Messages.nlt()}{BindingMetadata.Messages.nlu()}{BindingMetadata.Messages.nlv()}{BindingMetadata.Messages.nlw()}"
                        + $"{quote}{value.ToUpperInvariant()}{quote}";
                });
        }
    }
}
