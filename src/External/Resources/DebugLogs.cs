/*
 * Builds the text of debug-level log messages as plain strings, grouped in regions by the area
 * that reports them. Most methods return a fixed sentence or splice their arguments into a
 * template with no shared state. The multi-line builders put each value on its own tab-indented
 * line under a heading. The one method with its own error handling is AbTestsRemoteConfigReceived:
 * if formatting the experiment list throws, it logs the exception through Log.Error and returns a
 * shorter message.
 */
using System;
using System.Linq;
using System.Text;
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using LansaVan.Core.Internal.Backends.Json.ABTests;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Storages.Entries;

namespace LansaVan.Core.External.Resources
{
    internal static class DebugLogs
    {
        #region Network

        /// <summary>
        /// Each argument goes on its own line after a fixed label, and url is printed under the
        /// "Method" label. A null argument adds nothing after its label, since string concatenation
        /// treats null as empty.
        /// </summary>
        public static string RequestResponse(string url, string type, string headers, string encodedHeaders,
            string uuid, string content)
        {
            return "[Network Module]\n" +
                   "Method: " + url + "\n" +
                   "Content - type: " + type + "\n" +
                   "Headers: " + headers + "\n" +
                   "EncodedHeaders: " + encodedHeaders + "\n" +
                   "Content UUID: " + uuid + "\n" +
                   "Content: " + content;
        }

        #endregion

        #region Database

        public static string IsClearLaunchOfSdk()
        {
            return "[Database Module] It's a clean launch of the SDK";
        }

        public static string TryingToLoadDatabase()
        {
            return "[Database Module] Trying to load database";
        }

        #endregion

        #region Internal

        public static string CurrencyAccrualsTimerTick()
        {
            return "Currency accrual timer tick";
        }

        public static string EnoughEventsForDispatching()
        {
            return "There are enough events for dispatching";
        }

        public static string StartActivity()
        {
            return "Start activity";
        }

        public static string StopActivity()
        {
            return "Stop activity";
        }

        public static string RemoveInactiveUsers(string[] userIds)
        {
            // userIds is checked with Ensure before the join. Ids are separated by a comma and a
            // space, so {"a","b"} gives "Remove inactive users [a, b]".
            Ensure.ArgumentNotNull(userIds, nameof(userIds));
            return "Remove inactive users [" + string.Join(", ", userIds) + "]";
        }

        public static string SdkVersionUpdated()
        {
            return "SDK version updated";
        }

        public static string TryingToGetAnalyticsConfigurationFromServer()
        {
            return "Trying to get analytics configuration from the server";
        }

        /// <summary>
        /// seconds is printed as given, so for 30 the message ends "retrying after 30 seconds".
        /// </summary>
        public static string TryingToGetAnalyticsConfigurationUsingDefaultAndRetryingAfter(long seconds)
        {
            return
                $"Failed to get analytics configuration, using the default configuration and retrying after {seconds} seconds";
        }

        #endregion

        #region IdPresenter

        /// <summary>
        /// A zero value means that identifier is absent and its line is left out. Example: userId
        /// "u1", lansavanId 5, crossPlatformLansavanId 0 and timestamp 7 give the heading line,
        /// then "\tLansavanId: 5" and "\tLansavanIdTimestamp: 7".
        /// </summary>
        public static string UpdatedBackendIdentifiersAre(string userId, long lansavanId,
            long crossPlatformLansavanId, long lansavanIdTimestamp)
        {
            var builder = new StringBuilder();
            builder.AppendLine($"For [{userId}] user the updated backend identifiers are:");

            // When both identifiers are zero, only "No Identifiers" is written, and a non-zero
            // timestamp is dropped as well.
            if (lansavanId == 0L && crossPlatformLansavanId == 0L)
            {
                builder.AppendLine("\tNo Identifiers");
            }
            else
            {
                if (lansavanId != 0L)
                {
                    builder.AppendLine($"\tLansavanId: {lansavanId}");
                }

                if (crossPlatformLansavanId != 0L)
                {
                    builder.AppendLine($"\tCrossPlatformLansavanId: {crossPlatformLansavanId}");
                }

                // The timestamp line is only reachable when at least one identifier is non-zero.
                if (lansavanIdTimestamp != 0L)
                {
                    builder.AppendLine($"\tLansavanIdTimestamp: {lansavanIdTimestamp}");
                }
            }

            // AppendLine ends every line with a line break, so the text goes through
            // RemoveNewLineSymbolFromEnd before it is returned.
            return builder.ToString().RemoveNewLineSymbolFromEnd();
        }

        public static string BackendIdentifiersRequestRetryAfter(long seconds)
        {
            return $"BackendIdentifiers: let's retry after: {seconds}";
        }

        public static string BackendIdentifiersDoNotRetry()
        {
            return $"BackendIdentifiers: doNotRetry";
        }

        public static string BackendIdentifiersUnknownError()
        {
            return "Backend Identifiers: Unknown error!";
        }

        #endregion

        #region Manager

        /// <summary>
        /// true prints "Enable" and false prints "Disable".
        /// </summary>
        public static string ResourceAggregationIs(bool value)
        {
            return $"Resource aggregation is {(value ? "Enable" : "Disable")}";
        }

        public static string SdkConfigHasBeenReceived(string json)
        {
            // Null and empty input get a tab-prefixed placeholder instead of being passed to
            // PrettifyIfJson. The placeholder then sits indented on the second line, as a real
            // body would.
            var result = json == null
                ? "\tNull"
                : json.Length == 0
                    ? "\tEmpty string"
                    : json.PrettifyIfJson();

            // The heading and the body are joined with a line feed before TabNotFirstLines runs on
            // the whole text.
            return $"The SDK analytics configuration has been received:\n{result}".TabNotFirstLines();
        }

        public static string ActivityHasAlreadyStarted()
        {
            return "Activity has already started";
        }

        #endregion

        #region Queue

        public static string NetworkQueueIsStopped()
        {
            return "The network queue is stopped";
        }

        #endregion

        #region Storage

        /// <summary>
        /// All four resource messages share one layout: a heading, then one tab-indented field per
        /// line. The enum is interpolated through its ToString, which gives the member name for a
        /// defined value.
        /// </summary>
        public static string InsertCurrencyAccrualsResource(long userId, EAccrualType type, string name, long amount,
            string source)
        {
            return $"Insert CA resources:\n" +
                   $"\tUserId: {userId}\n" +
                   $"\tType: {type}\n" +
                   $"\tName: {name}\n" +
                   $"\tAmount: {amount}\n" +
                   $"\tSource: {source}";
        }

        public static string UpdateCurrencyAccrualsResource(long userId, EAccrualType type, string name, long amount,
            string source)
        {
            return $"Update CA resources:\n" +
                   $"\tUserId: {userId}\n" +
                   $"\tType: {type}\n" +
                   $"\tName: {name}\n" +
                   $"\tAmount: {amount}\n" +
                   $"\tSource: {source}";
        }

        /// <summary>
        /// Same layout as the CA messages, but with a ResourceType and no Source line.
        /// </summary>
        public static string InsertLevelUpResource(long userId, ResourceType type, string name, long amount)
        {
            return $"Insert LU resources:\n" +
                   $"\tUserId: {userId}\n" +
                   $"\tType: {type}\n" +
                   $"\tName: {name}\n" +
                   $"\tAmount: {amount}";
        }

        public static string UpdateLevelUpResource(long userId, ResourceType type, string name, long amount)
        {
            return $"Update LU resources:\n" +
                   $"\tUserId: {userId}\n" +
                   $"\tType: {type}\n" +
                   $"\tName: {name}\n" +
                   $"\tAmount: {amount}";
        }

        #endregion

        #region ContinuousLocationTracker

        /// <summary>
        /// name is interpolated as given, so a null name leaves an empty gap after "location:".
        /// </summary>
        public static string LocationHasBeenCanceled(string name)
        {
            return $"The location: {name} has been canceled";
        }

        #endregion

        #region OgreLogsViewer

        public static string DefaultUserActivated()
        {
            return "Default user activated!";
        }

        public static string BackendIdentifiersHasNotBeenUpdatedBecauseTrackingIsDisabled()
        {
            return "BackendIdentifiers: The query result was not applied. Tracking is Disabled";
        }

        public static string ReceivingOperationForUserBackendIdentifiersHasBeenCanceled(string guid)
        {
            return $"Receiving operation for user backend identifiers [{guid}] has been canceled";
        }

        public static string ReceivingOperationForUserBackendIdentifiersHasBeenCompleted(string guid)
        {
            return $"Receiving operation for user backend identifiers [{guid}] has been completed";
        }

        public static string ReceivingOperationForUserBackendIdentifiersIsStarting(string guid)
        {
            return $"Receiving operation for user backend identifiers [{guid}] is starting...";
        }

        public static string InactiveUsersRemovedBecauseCountingTypeChanged()
        {
            return
                $"Because user counting type changed all inactive users have been removed and lansavan IDs have been cleared";
        }

        #endregion

        #region AnalyticsUtils

        public static string SuccessfullyOpenedConnectionToDatabase(string databasePath)
        {
            return $"[Database Module] Successfully opened connection to database at {databasePath}";
        }

        public static string UserEngagementWasNotGeneratedBecauseLengthIsZero()
        {
            return $"The user engagement event was not generated, session length is zero";
        }

        public static string TestString(string origin, string base64)
        {
            // Encoding.Default.WebName shows the runtime's default encoding next to the origin
            // text and its Base64 form. The brackets make leading or trailing spaces in each value
            // visible.
            return $"Test string:" +
                   $"\n\tDefault Encoding WebName: [{Encoding.Default.WebName}]" +
                   $"\n\tOrigin: [{origin}]" +
                   $"\n\tBase64: [{base64}]";
        }

        #endregion

        #region Modules

        /// <summary>
        /// Only the experiments line can fail here. A null array makes Select throw, and a null
        /// element throws on ToString. An empty array gives "Experiments: " with nothing after it.
        /// </summary>
        public static string AbTestsRemoteConfigReceived(string userId, long version,
            ABTestsExperimentJson[] experiments)
        {
            try
            {
                return
                    $"[A/B-Test Module] For user [{userId}] the remote configuration has been received:" +
                    $"\n\tCurrent config version: {version}" +
                    $"\n\tExperiments: {string.Join(", ", experiments.Select(x => x.ToString()))}";
            }
            catch (Exception ex)
            {
                // The first argument is passed as null, so only the exception reaches Log.Error.
                // The message then drops the experiments line.
                Log.Error(null, ex);
                return
                    $"[A/B-Test Module] For user [{userId}] the remote configuration has been received:" +
                    $"\n\tCurrent config version: {version}";
            }
        }

        #endregion
    }
}
