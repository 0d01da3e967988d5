/*
 * Holds the JSON key names that the event entities write, gathered in one place. Changing a value
 * here changes the key in every JSON object that uses it. Most constants are named after their
 * value, but some are not, so search by the string value as well as the constant name.
 */
namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    /// <summary>
    /// JSON keys that the event entities write, and the newline that their ToString dumps use.
    /// </summary>
    internal static class EventParametersConstants
    {
        /// <summary>
        /// A fixed "\n", whatever the OS's own Environment.NewLine is.
        /// </summary>
        public const string NewLineSymbol = "\n";

        public const string Code = "code";
        public const string Timestamp = "timestamp";
        public const string SessionId = "sessionId";
        public const string Level = "level";
        public const string InProgress = "inProgress";
        public const string Name = "name";
        public const string Parameters = "parameters";
        public const string Source = "source";
        public const string Spent = "spent";
        public const string Earned = "earned";
        public const string Bought = "bought";
        public const string Balance = "balance";
        public const string Cheater = "cheater";

        /// <summary>
        /// The ad keys are shorter than their constant names: AdNetwork is "network" and AdUnit is
        /// "unit".
        /// </summary>
        public const string AdNetwork = "network";
        public const string Placement = "placement";
        public const string AdUnit = "unit";
        public const string Revenue = "revenue";

        /// <summary>
        /// The device description keys. The constant names match their values here.
        /// </summary>
        public const string OsVersion = "osVersion";
        public const string Os = "os";
        public const string DisplayPpi = "displayPpi";
        public const string DisplayResolution = "displayResolution";
        public const string DisplayDiagonal = "displayDiagonal";
        public const string Manufacturer = "manufacturer";
        public const string Model = "model";
        public const string TimeZoneOffset = "timeZoneOffset";
        public const string IsLimitAdTrackingEnabled = "isLimitAdTrackingEnabled";
        public const string AdvertisingId = "advertisingId";
        public const string Uuid = "uuid";
        public const string DeviceType = "deviceType";
    }
}
