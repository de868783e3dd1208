using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace App.Notifications
{
    public static class VersionPrefixHelper
    {
        public static string PreserveVersionPrefix(string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
            {
                return b;
            }
            Match c = Regex.Match(a, BindingMetadata.Messages.ldk());
            Match d = Regex.Match(b, BindingMetadata.Messages.ldk());
            // b is returned unchanged when either string lacks a match or both matches are already
            // equal.
            if (!c.Success || !d.Success || c.Value == d.Value)
            {
                return b;
            }
            // Replaces the first d.Length characters of b with a's match and keeps the rest of b.
            return c.Value + b.Substring(d.Length);
        }
    }
}
