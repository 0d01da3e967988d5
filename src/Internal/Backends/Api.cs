/*
 * Collects the constants used to build backend request addresses: a base address, an API version
 * segment, path segments for the analytics, config, report and identification routes, and the name
 * of the app id query parameter. The nested classes group the pieces used for the certificate
 * link, receipt validation and the A/B test config and offer endpoints. Only the two Debug
 * properties can change at runtime.
 */
namespace LansaVan.Core.Internal.Backends
{
    internal static class Api
    {
        public const string BASE_URL = "https://statgw.analytics.example";

        public const string API_VERSION = "v2";

        /// <summary>
        /// Unlike the constants, these are settable and are shared process-wide through the static
        /// class; nothing here assigns them, so they start as null.
        /// </summary>
        public static string DebugUrlRoot { get; set; }
        public static string DebugUrlSegment { get; set; }

        public const string ANALYTICS_PATH_SEGMENT = "analytics";
        
        public const string CONFIG_PATH_SEGMENT = "config";

        public const string REPORT_PATH_SEGMENT = "report";
        
        public const string IDENTIFICATION_PATH_SEGMENT = "identification";

        public const string APP_ID_QUERY_PARAMETER = "appId";

        /// <summary>
        /// The link id value is kept as a string, so it can be placed into a query without
        /// conversion.
        /// </summary>
        public static class Certificate
        {
            public const string DOMAIN = "https://go.microsoft.com";

            public const string FWLINK_PATH_SEGMENT = "fwlink";

            public const string LINK_ID_QUERY_PARAMETER_KEY = "LinkId";

            public const string LINK_ID_QUERY_PARAMETER_VALUE = "246509";

            public const string CERTIFICATE_ID_QUERY_PARAMETER_KEY = "cid";
        }

        public static class ReceiptValidation
        {
            public const string ENDPOINT = "verify/payment";

            public const string PARAMETER_APP_ID = "appId";
        }

        public static class ABTests
        {
            public const string CONFIG_ENDPOINT = "remoteconfig/experiments";
            public const string OFFER_ENDPOINT = "remoteconfig/offer";
        }
    }
}
