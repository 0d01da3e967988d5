/*
 * Declares a releasable project-settings contract for user-counting and referrer flags, time
 * values, tracking availability, excluded events, real-currency payment marks keyed by order id,
 * and a few counts.
 */
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal interface IProjectService : IReleasable
    {
        bool IsUserCounting { get; set; }

        bool IsReferrerSent { get; set; }

        /// <summary>
        /// This is read-only, unlike the flags above it.
        /// </summary>
        long CountForRequest { get; }

        long ServerTime { get; }

        long SavedTime { get; set; }

        bool TrackingAvailable { get; set; }

        ExcludeEvents GetExcludeEvents();

        /// <summary>
        /// This takes the app key as a string, as IStorage.Initialize does.
        /// </summary>
        void Initialize(string appKey);

        /// <summary>
        /// This is the query half of a pair with MarkRealCurrencyPayment; both are keyed by the
        /// order id string.
        /// </summary>
        bool IsRealCurrencyPaymentMarked(string orderId);

        void MarkRealCurrencyPayment(string orderId);

        long GetNumberOfCurrencies();

        long GetUserCardKeyCount();

        void UpdateValidator();
    }
}
