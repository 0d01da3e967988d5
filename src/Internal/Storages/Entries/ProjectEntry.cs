/*
 * Per-project configuration and state row, read and written through DbModel column accessors. Most
 * properties map one-to-one to a column of the same name. NumberOfCurrencies and UserCardKeysCount
 * instead go through the string accessors and are parsed on read, so an unset value comes back as
 * null.
 */
using System;

namespace LansaVan.Core.Internal.Storages.Entries
{
    internal class ProjectEntry : DbModel
    {
        public string ApplicationId
        {
            get { return GetString("applicationId"); }
            set { SetString("applicationId", value); }
        }

        public bool TrackingAvailable
        {
            get { return GetBool("trackingAvailable"); }
            set { SetBool("trackingAvailable", value); }
        }

        public long SessionTimeout
        {
            get { return GetLong("sessionTimeout"); }
            set { SetLong("sessionTimeout", value); }
        }
        /// <summary>
        /// The key is lansavanIdTimeout, matching the column added in schema version 5. For rows
        /// created before that step, the column holds null until it is written.
        /// </summary>
        public long LansaVanIdTimeout
        {
            get { return GetLong("lansavanIdTimeout"); }
            set { SetLong("lansavanIdTimeout", value); }
        }

        public long AliveTimeout
        {
            get { return GetLong("aliveTimeout"); }
            set { SetLong("aliveTimeout", value); }
        }

        public long CurrencyAggregationTimeout
        {
            get { return GetLong("currencyAggregationTimeout"); }
            set { SetLong("currencyAggregationTimeout", value); }
        }
        
        /// <summary>
        /// Stored through SetString and parsed with Convert.ToInt64 on read. Null or empty text
        /// gives null, and text that is not a whole number makes the getter throw FormatException.
        /// For example, setting 3 stores "3", which reads back as 3. The column itself is declared
        /// integer in schema version 4.
        /// </summary>
        public long? NumberOfCurrencies
        {
            get
            {
                var value = GetString("numberOfCurrencies");
                return !string.IsNullOrEmpty(value) ? Convert.ToInt64(value) : (long?) null;
            }
            // value?.ToString() hands null to SetString for an unset count instead of writing any
            // text.
            set { SetString("numberOfCurrencies", value?.ToString()); }

        }
        /// <summary>
        /// Same text round trip and null handling as NumberOfCurrencies; the column comes from the
        /// same version 4 migration.
        /// </summary>
        public long? UserCardKeysCount
        {
            get
            {
                var value = GetString("userCardKeysCount");
                return !string.IsNullOrEmpty(value) ? Convert.ToInt64(value) : (long?) null;
            }
            set { SetString("userCardKeysCount", value?.ToString()); }
        }

        public long CountForRequest
        {
            get { return GetLong("countForRequest"); }
            set { SetLong("countForRequest", value); }
        }

        public long EventParamsCount
        {
            get { return GetLong("eventParamsCount"); }
            set { SetLong("eventParamsCount", value); }
        }

        public long ServerTime
        {
            get { return GetLong("serverTime"); }
            set { SetLong("serverTime", value); }
        }

        public long SavedTime
        {
            get { return GetLong("savedTime"); }
            set { SetLong("savedTime", value); }
        }

        public long TimeForRequest
        {
            get { return GetLong("timeForRequest"); }
            set { SetLong("timeForRequest", value); }
        }

        public bool IsUserCounting
        {
            get { return GetBool("isUserCounting"); }
            set { SetBool("isUserCounting", value); }
        }

        public bool IsReferralSent
        {
            get { return GetBool("isReferralSent"); }
            set { SetBool("isReferralSent", value); }
        }

        public string ApplicationVersion
        {
            get { return GetString("appVersion"); }
            set { SetString("appVersion", value); }
        }

        public string ApplicationBuildVersion
        {
            get { return GetString("appBuildVersion"); }
            set { SetString("appBuildVersion", value); }
        }

        /// <summary>
        /// Kept as a raw string; nothing here parses or validates it as JSON.
        /// </summary>
        public string ExcludeJson
        {
            get { return GetString("excludeJson"); }
            set { SetString("excludeJson", value); }
        }

        /// <summary>
        /// Holds a user id, but the schema declares no foreign key for this column, unlike
        /// users.projectId.
        /// </summary>
        public long ActiveUserId
        {
            get { return GetLong("activeUserId"); }
            set { SetLong("activeUserId", value); }
        }
    }
}
