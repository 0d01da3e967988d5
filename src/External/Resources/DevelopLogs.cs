/*
 * Builds a message for user card keys that have no stored properties, after checking the keys with
 * Ensure. The keys are joined with commas and no space.
 */
using LansaVan.Core.External.Tools;

namespace LansaVan.Core.External.Resources
{
    internal static class DevelopLogs
    {
        public static string UserCardPropertiesNotExist(params string[] keys)
        {
            Ensure.ArgumentNotNullOrEmpty(keys, nameof(keys));
            return $"[User Card] Properties for keys [{string.Join(",", keys)}] are not exist";
        }
    }
}
