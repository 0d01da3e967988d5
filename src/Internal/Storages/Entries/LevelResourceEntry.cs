/*
 * A user's named resource amount tagged with a ResourceType. Each property forwards to DbModel
 * accessors whose keys match the levelResources columns in the first migration.
 */
using LansaVan.Core.Internal.Storages;

namespace LansaVan.Core.Internal.Storages.Entries
{
    internal class LevelResourceEntry : DbModel
    {
        public long UserId
        {
            get { return GetLong("userId"); }
            set { SetLong("userId", value); }
        }

        public ResourceType Type
        {
            // ResourceType is stored as a number, so reordering or renumbering its members changes
            // how saved rows are read.
            get { return (ResourceType) GetLong("type"); }
            set { SetLong("type", (long) value); }
        }

        public string Name
        {
            get { return GetString("name"); }
            set { SetString("name", value); }
        }

        public long Amount
        {
            get { return GetLong("amount"); }
            set { SetLong("amount", value); }
        }
    }
}
