/*
 * Stores a project as a DbModel record with its id, a version number and user properties. The user
 * properties are serialized as one object under "userProperties", and ABTestsUserPropertiesEntity
 * holds only Country.
 */
using LansaVan.Core.Internal.Storages;

namespace LansaVan.Core.Internal.Domain.Entities.ABTests
{
    internal class ABTestsProjectEntity : DbModel
    {
        public long ProjectId
        {
            get { return GetLong("projectId"); }
            set { SetLong("projectId", value); }
        }

        public long Version
        {
            get { return GetLong("version"); }
            set { SetLong("version", value); }
        }

        public ABTestsUserPropertiesEntity UserProperties
        {
            get { return GetSerializable<ABTestsUserPropertiesEntity>("userProperties"); }
            set { SetSerializable("userProperties", value); }
        }
    }
}
