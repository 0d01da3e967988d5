/*
 * Declares a releasable contract for recording level resources and reading them back by kind:
 * spent, earned or bought.
 */
using System.Collections.Generic;
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal interface ILevelResourceService : IReleasable
    {
        void ClearResources();

        /// <summary>
        /// Spent amounts arrive as int values per string key, while every getter returns long
        /// values per key.
        /// </summary>
        void AddSpentResources(IReadOnlyDictionary<string, int> resources);

        /// <summary>
        /// Accruals carry an EAccrualType, as in the currency accrual service.
        /// </summary>
        void AddAccrualResource(EAccrualType type, string name, int amount);

        IReadOnlyDictionary<string, long> GetSpentResources(long numberOfCurrencies);

        IReadOnlyDictionary<string, long> GetEarnedResources(long numberOfCurrencies);

        IReadOnlyDictionary<string, long> GetBoughtResources(long numberOfCurrencies);
    }
}
