/*
 * Persisted form of an outgoing package: the owning user id, the package JSON and its uuid.
 * ToPackage rebuilds a Package from the stored json and uuid, matching the shape
 * PackageEntity.ToPackage produces.
 */
using LansaVan.Core.Internal.Backends;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Storages.Entries
{
    internal sealed class PackageEntry : DbModel
    {
        public long UserId
        {
            get { return GetLong("userId"); }
            set { SetLong("userId", value); }
        }

        public JObject Json
        {
            get { return GetJson("json"); }
            set { SetJson("json", value); }
        }
        
        public string Uuid
        {
            get { return GetString("uuid"); }
            set { SetString("uuid", value); }
        }

        public Package ToPackage()
        {
            return new Package
            {
                Json = Json,
                Uuid = Uuid
            };
        }
    }
}
