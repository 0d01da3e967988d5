/*
 * Builds error-level log message texts, grouped in regions named after the part that reports them.
 * Each method only returns a string: a fixed sentence, or a template with its arguments
 * concatenated or interpolated in. Most start with a bracketed module tag such as "[Backend
 * Module]". Null string arguments leave gaps in the text rather than failing.
 */
namespace LansaVan.Core.External.Resources
{
    internal static class ErrorLogs
    {
        #region BackendModule

        /// <summary>
        /// error is appended after "Error: ", so a null error leaves the line ending with that
        /// label.
        /// </summary>
        public static string CantParseResponseData(string error)
        {
            return "[Backend Module] Can't parse response data. Error: " + error;
        }

        public static string CantCreateConfigRequest(string description)
        {
            return "[Backend Module] Can't create a config request. Error: " + description;
        }

        public static string CantCreateReportRequest(string description)
        {
            return "[Backend Module] Can't create a send report request. Error: " + description;
        }

        public static string CantParseVerificationData()
        {
            return "[Backend Module] Can't parse verification data";
        }

        #endregion

        #region Network

        /// <summary>
        /// The header value is wrapped in square brackets, so an empty or space-padded header is
        /// still visible.
        /// </summary>
        public static string CantEncodeHeaderIntoBase64String(string value)
        {
            return "[Network Module] Can't encode the header into a base64 string [" + value + "]";
        }

        #endregion

        #region UserCard

        /// <summary>
        /// T1 and T2 are separate type parameters because the message reports a type mismatch. Both
        /// values print through their ToString, so an int 5 and a long 2 give "Value [5] type does
        /// not match the increment value [2]".
        /// </summary>
        public static string TypeDoesNotMatchInIncrement<T1, T2>(T1 savedValue, T2 incrementValue)
        {
            return
                $"[User Card] In The increment method problem has occurred: \n\tValue [{savedValue}] type does not match the increment value [{incrementValue}]";
        }

        public static string OverflowInIncrement(string key)
        {
            return "[User Card] The incremented value [" + key + "] caused overflow";
        }

        #endregion

        #region System

        /// <summary>
        /// The status code and its description are printed side by side. For example, 500 and
        /// "Internal Server Error" give "submission failed: 500 Internal Server Error".
        /// </summary>
        public static string ReportSubmissionFailed(string uuid, int statusCode, string statusCodeDescription)
        {
            return $"Report [{uuid}] submission failed: {statusCode} {statusCodeDescription}";
        }

        #endregion

        #region DeviceInformationOperation

        public static string CannotObtainDeviceInformation()
        {
            return "Cannot obtain device information!";
        }

        #endregion

        #region CurrencyAccrualsOperation

        /// <summary>
        /// The CA and LU overflow messages differ only in their prefix, and name is concatenated,
        /// so null leaves it blank.
        /// </summary>
        public static string CurrencyAccrualsResourceIsOverflowed(string name)
        {
            return "CA resource: " + name + " is overflowed";
        }

        #endregion

        #region InsertLevelUpResourceOperation

        public static string LevelUpResourceIsOverflowed(string name)
        {
            return "LU resource: " + name + " is overflowed";
        }

        #endregion

        #region CustomEventParameters

        /// <summary>
        /// count fills the limit slot of the message.
        /// </summary>
        public static string CustomEventParametersLimitIsReached(long count)
        {
            return $"[CustomEventParameters] Limit of [{count}] is reached when adding a new parameter";
        }

        #endregion

        #region ReceiveUserDataJsonFromResponseJsonOperation

        /// <summary>
        /// The type is interpolated through Type.ToString, which gives its full name, such as
        /// "System.Int64". The JSON follows on an indented line inside single quotes.
        /// </summary>
        public static string JsonPropertyCannotBeReceived(string json, string property, System.Type type)
        {
            return $"The JSON property [{property}] of type [{type}] cannot be received\n\tJSON:'{json}'";
        }

        #endregion

        #region DeserializeObjectCatched

        /// <summary>
        /// The JSON is quoted, so an empty string shows as ''. place is written on its own line.
        /// </summary>
        public static string JsonCannotBeParsed(string place, string json)
        {
            return "The JSON cannot be parsed" +
                   "\n\tAn error has occurred at: " + place +
                   "\n\tJSON: '" + json + "'";
        }

        #endregion

        #region InsertLevelUpResourcesOperation

        /// <summary>
        /// A null key and an empty key have separate texts.
        /// </summary>
        public static string KeyCannotBeNull()
        {
            return $"The key cannot be null!";
        }

        public static string KeyCannotBeEmpty()
        {
            return "The key cannot be empty!";
        }

        #endregion

        #region ABTestsOperation

        public static string ABTestsDefaultParametersIsEmpty()
        {
            return "[A/B-Test Module] Default parameters is empty, the start of the experiment is impossible";
        }

        public static string ABTestsRemoteValueCastError(string key)
        {
            return "[A/B-Test Module] Remote value for the key [" + key +
                   "] can't be cast to default value type!";
        }

        #endregion
    }
}
