/*
 * Lists the reserved user card keys and maps each to a bool value description.
 */
using System.Collections.Generic;

namespace LansaVan.Core.External.Modules.UserCard
{
    internal static class UserCardKeys
    {
        public static readonly string CHEATER = "cheater";
        public static readonly string TESTER = "tester";

        /// <summary>
        /// All must stay below CHEATER and TESTER, because static initializers run in text order
        /// and null keys would make the dictionary initializer throw.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, UserCardKeyDescription>
            All = new Dictionary<string, UserCardKeyDescription>
            {
                {CHEATER, new UserCardKeyDescription(typeof(bool))},
                {TESTER, new UserCardKeyDescription(typeof(bool))}
            };
    }
}
