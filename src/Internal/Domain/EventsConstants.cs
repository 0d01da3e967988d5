/*
 * Maps each event kind to a short string code. These are const fields, so their values are
 * compiled into every caller. Changing one changes what new code emits, but any value already
 * persisted or sent under the old code no longer equals it.
 */
namespace LansaVan.Core.Internal.Domain
{
    class EventsConstants
    {
        public const string CUSTOM_EVENT = "ce";
        public const string REFERRAL = "rf";
        public const string TUTORIAL = "tr";
        public const string ALIVE = "al";
        public const string VIRTUAL_CURRENCY_PAYMENT = "vp";
        public const string CURRENCY_ACCRUAL = "ca";
        public const string SOCIAL_NETWORK_POST = "sp";
        public const string SOCIAL_NETWORK_CONNECT = "sc";
        public const string SESSION_START = "ss";
        public const string REAL_CURRENCY_PAYMENT = "rp";
        public const string PEOPLE_EVENT = "pl";
        public const string TRACKING_STATUS = "ts";
        public const string PROGRESSION_EVENT = "pe";
        public const string USER_ENGAGEMENT = "ue";
        public const string DEVICE_INFO = "di";
        public const string LEVEL_UP = "lu";
        public const string PUSH_TOKEN = "pt";
        public const string PUSH_OPENED = "po";
        public const string PUSH_RECEIVED = "pr";
        /// <summary>
        /// This code and TESTER are four characters long; every other code here has two.
        /// </summary>
        public const string AD_IMPRESSION = "adrv";
        public const string CURRENT_BALANCE = "cb";
        public const string CHEATER = "ch";
        public const string TESTER = "tstr";
    }
}
