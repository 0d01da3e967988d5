/*
 * Stores one user's state for one experiment as a DbModel record: the user and experiment ids,
 * whether the experiment may run, and the marker of the group joined. Involvement goes in as a
 * serialized ABTestsExperimentMarkerEntity.
 */
using LansaVan.Core.Internal.Storages;

namespace LansaVan.Core.Internal.Domain.Entities.ABTests
{
    internal class ABTestsExperimentStateEntity : DbModel
    {
        public long UserId
        {
            get { return GetLong("userId"); }
            set { SetLong("userId", value); }
        }

        public long ExperimentId
        {
            get { return GetLong("experimentId"); }
            set { SetLong("experimentId", value); }
        }

        public bool RunAbility
        {
            // True is passed to GetBool as the fallback, so a record that never had this key set
            // reads as runnable.
            get { return GetBool("runAbility", true); }
            set { SetBool("runAbility", value); }
        }

        public ABTestsExperimentMarkerEntity Involvement
        {
            get { return GetSerializable<ABTestsExperimentMarkerEntity>("involvement"); }
            set { SetSerializable("involvement", value); }
        }
    }
}
