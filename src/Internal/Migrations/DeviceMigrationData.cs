/*
 * Device-level data handed from the migration reader to SdkMigrationWriter; the list fields are
 * never reassigned, only filled in place.
 */
using System.Collections.Generic;

namespace LansaVan.Core.Internal.Migrations
{
    internal sealed class DeviceMigrationData
    {
        public string DeviceId;
        public string PrevDeviceId;
        public bool TrackingDisabled;
        public string ActiveUserId;
        public readonly List<string> TransactionIds = new List<string>();
        public readonly List<UserMigrationData> Users = new List<UserMigrationData>();
    }
}
