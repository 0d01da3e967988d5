/*
 * Successful config outcome: an immutable set of limits, timeouts and flags taken from the config
 * response, plus the raw config text, the user properties text and the parsed ExcludeEvents. The
 * code attaches no units to the time and count values and stores each one exactly as passed.
 */
namespace LansaVan.Core.Internal.Backends.Responses.Config
{
    internal sealed class ResultConfig : BaseConfig
    {
        public long TimeForRequest { get; }
        public int CountForRequest { get; }
        public int EventParamsCount { get; }
        public long SessionTimeout { get; }
        public long LansaVanIdTimeout { get; }
        public long ServerTime { get; }
        public long AliveTimeout { get; }
        public long CurrencyAggregationTimeout { get; }
        public long NumberOfCurrencies { get; }
        public long UserCardKeysCount { get; }
        public bool UserCounting { get; }
        public string RawConfig { get; }
        public string UserProperties { get; }
        public ExcludeEvents Exclude { get; }

        /// <summary>
        /// The parameter order differs from the property order: exclude comes before userCounting,
        /// and rawConfig and userProperties are last. Positional calls must follow this list, not
        /// the order of the properties.
        /// </summary>
        public ResultConfig(
            long timeForRequest, int countForRequest, int eventParamsCount, long sessionTimeout,
            long lansavanIdTimeout, long serverTime, long aliveTimeout, long currencyAggregationTimeout,
            long numberOfCurrencies, long userCardKeysCount, ExcludeEvents exclude, bool userCounting,
            string rawConfig, string userProperties
            )
        {
            TimeForRequest = timeForRequest;
            CountForRequest = countForRequest;
            EventParamsCount = eventParamsCount;
            SessionTimeout = sessionTimeout;
            LansaVanIdTimeout = lansavanIdTimeout;
            ServerTime = serverTime;
            AliveTimeout = aliveTimeout;
            CurrencyAggregationTimeout = currencyAggregationTimeout;
            NumberOfCurrencies = numberOfCurrencies;
            UserCardKeysCount = userCardKeysCount;
            Exclude = exclude;
            UserCounting = userCounting;
            RawConfig = rawConfig;
            UserProperties = userProperties;
        }
    }
}
