/*
 * One tutorial step number recorded for a user. Both userId and step are read and written as longs
 * through DbModel accessors.
 */
using LansaVan.Core.Internal.Domain;
using LansaVan.Core.Internal.Domain.Entries;

namespace LansaVan.Core.Internal.Storages.Entries
{
    internal sealed class TutorialStepMarkEntry : DbModel
    {
        public long UserId
        {
            get { return GetLong("userId"); }
            set { SetLong("userId", value); }
        }

        public long Step
        {
            get { return GetLong("step"); }
            set { SetLong("step", value); }
        }
    }
}
