/*
 * Declares a releasable contract for recording currency accruals by type, source, name and amount,
 * reading them back for a given number of currencies, and clearing them.
 */
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Domain.Entities;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal interface ICurrencyAccrualService : IReleasable
    {
        CurrencyAccrualsEntity GetCurrencyAccruals(long numberOfCurrencies);

        void AddCurrencyAccrual(EAccrualType type, string source, string name, int amount);

        void ClearCurrencyAccruals();

        /// <summary>
        /// Unlike GetCurrencyAccruals, which returns a single entity, this returns an array, taking
        /// the same numberOfCurrencies argument.
        /// </summary>
        CurrencyAccrualsEntity[] GetCurrencyAccrualsOfInactiveUsers(long numberOfCurrencies);

        void ClearCurrencyAccrualsOfInactiveUsers();
    }
}
