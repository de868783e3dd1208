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
        /// Runs the exact path first and rewrites it only when that finds nothing. c is true only
        /// when the rewritten path found the node. Only the rewritten lookup is wrapped in try.
        /// </summary>
        public static System.Xml.XmlNode SelectSingleNodeOrFallback(System.Xml.XmlNode a, string b, out bool c)
        {
            c = false;
            XmlNode d = a.SelectSingleNode(b);
            if (d != null)
            {
                return d;
            }
            string e = ReplaceWithCaseVariant(b);
            // When the rewrite changes nothing, the same query would just run again, so null is
            // returned directly.
            if (e == b)
            {
                return null;
            }
            try
            {
                d = a.SelectSingleNode(e);
            }
            catch
            {
                return null;
            }
            c = d != null;
            return d;
        }

        internal static string ReplaceWithCaseVariant(string a)
        {
            return Regex.Replace(a,
                BindingMetadata.Messages.ldj(),
                delegate(Match e)
                {
                    string value = e.Groups[BindingMetadata.Messages.nlp()].Value;
                    // A group with no letters has no case variant, so the match stays as it was.
                    if (!value.Any(char.IsLetter))
                    {
                        return e.Value;
                    }
                    // An XPath string literal cannot contain its own delimiter, so the delimiter
                    // depends on whether the value holds a double quote.
                    string value2 = value.Contains('"') ? BindingMetadata.Messages.mki() : BindingMetadata.Messages.mcb();
                    return $"{BindingMetadata.Messages.nlq()}{e.Groups[BindingMetadata.Messages.nlr()].Value}{BindingMetadata.Messages.nls()}"
                        + $"{BindingMetadata.Messages.nlt()}{BindingMetadata.Messages.nlu()}{BindingMetadata.Messages.nlv()}{BindingMetadata.Messages.nlw()}"
                        + $"{value2}{value.ToUpperInvariant()}{value2}";
                });
        }
    }
}
