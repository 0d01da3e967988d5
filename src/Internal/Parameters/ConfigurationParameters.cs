/*
 * Default configuration values: tracking and user counting start enabled, and the rest set batch
 * size, timeouts, limits and server time. The currency and user card limits are ints, and the
 * other numbers are longs.
 */
namespace LansaVan.Core.Internal.Parameters
{
    internal static class ConfigurationParameters
    {
        public const bool DEFAULT_TRACKING_AVAILABLE = true;
        public const long DEFAULT_COUNT_EVENTS_FOR_REQUEST = 10;
        public const long DEFAULT_SESSION_TIMEOUT = 600000;
        /// <summary>
        /// 86400000 is 144 times the session timeout of 600000, and the alive timeout of 300000 is
        /// half the session timeout.
        /// </summary>
        public const long DEFAULT_LANSAVAN_ID_TIMEOUT = 86400000;
        public const long DEFAULT_ALIVE_TIMEOUT = 300000;
        public const long DEFAULT_CURRENCY_AGGREGATION_TIMEOUT = 360000;
        public const int DEFAULT_NUMBER_OF_CURRENCIES = 1000;
        public const int DEFAULT_USER_CARD_KEY_COUNT = 60;
        public const long DEFAULT_REQUEST_TIMEOUT = 150000;
        public const long DEFAULT_CUSTOM_EVENT_PARAMETERS_MAX_COUNT = 20;
        public const bool DEFAULT_IS_USER_COUNTING = true;
        public const long DEFAULT_SERVER_TIME = 0;
    }
}
