/*
 * Stores an experiment as a DbModel record. Every property reads and writes a named key through
 * the base class accessors instead of a backing field. The ids, the three dates and IsTesting use
 * the long and bool accessors. Parameters and Conditions are stored as whole serialized lists
 * through GetSerializable and SetSerializable. The getter and setter of each property must keep
 * using the same key string, or a written value would not be read back.
 */
using System.Collections.Generic;
using LansaVan.Core.Internal.Storages;

namespace LansaVan.Core.Internal.Domain.Entities.ABTests
{
    internal class ABTestsExperimentEntity : DbModel
    {
        public long ProjectId
        {
            get { return GetLong("projectId"); }
            set { SetLong("projectId", value); }
        }

        public long ExperimentId
        {
            get { return GetLong("experimentId"); }
            set { SetLong("experimentId", value); }
        }

        /// <summary>
        /// The three dates are plain longs with no unit or conversion applied here.
        /// </summary>
        public long CreationDate
        {
            get { return GetLong("creationDate"); }
            set { SetLong("creationDate", value); }
        }

        public long UpdateDate
        {
            get { return GetLong("updateDate"); }
            set { SetLong("updateDate", value); }
        }

        public long CompletionDate
        {
            get { return GetLong("completionDate"); }
            set { SetLong("completionDate", value); }
        }

        public bool IsTesting
        {
            get { return GetBool("isTesting"); }
            set { SetBool("isTesting", value); }
        }

        /// <summary>
        /// Replacing the list means assigning a new one through the setter, because the
        /// IReadOnlyList type offers no way to edit it in place.
        /// </summary>
        public IReadOnlyList<ABTestsExperimentParameterEntity> Parameters
        {
            get { return GetSerializable<IReadOnlyList<ABTestsExperimentParameterEntity>>("parameters"); }
            set { SetSerializable("parameters", value); }
        }

        public IReadOnlyList<ABTestsExperimentConditionEntity> Conditions
        {
            get { return GetSerializable<IReadOnlyList<ABTestsExperimentConditionEntity>>("conditions"); }
            set { SetSerializable("conditions", value); }
        }
    }
}
