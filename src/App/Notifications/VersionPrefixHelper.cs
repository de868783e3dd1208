using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace App.Notifications
{
    public static class VersionPrefixHelper
    {
        public static string PreserveVersionPrefix(string source, string target)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target))
            {
                return target;
            }
            Match sourcePrefix = Regex.Match(source, BindingMetadata.Messages.ldk());
            Match targetPrefix = Regex.Match(target, BindingMetadata.Messages.ldk());
            // target is returned unchanged when either string lacks a match or both matches are already
            // equal.
            if (!sourcePrefix.Success || !targetPrefix.Success || sourcePrefix.Value == targetPrefix.Value)
            {
                return target;
            }
            // Replaces the first targetPrefix.Length characters of target with source's match and keeps the rest of target.
            return sourcePrefix.Value + target.Substring(targetPrefix.Length);
        }
    }
}
