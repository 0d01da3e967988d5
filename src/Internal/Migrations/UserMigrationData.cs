using System.Collections.Generic;

namespace LansaVan.Core.Internal.Migrations
{
    /// <summary>
    /// One migrated user; UserCard values are expected to be bool, long, double or string.
    /// </summary>
    internal sealed class UserMigrationData
    {
        public string UserId;
        public string PrevUserId;
        public long Level;

        public readonly List<long> TutorialSteps = new List<long>();
        public readonly Dictionary<string, object> UserCard = new Dictionary<string, object>();
    }
}
