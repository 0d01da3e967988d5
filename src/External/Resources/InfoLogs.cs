/*
 * Builds info-level log message texts for the analytics, user card, network, storage and activity
 * paths. Nearly every method splices its arguments into a fixed template by concatenation or
 * interpolation, and booleans become "Enable" or "Disable". UserDataUpdated passes each user data
 * field with its own line to AppendIfNotNull or AppendIfNotNullOrEmpty, then puts the collected
 * text under a heading.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using LansaVan.Core.Internal.Backends.Json.Identification;
using LansaVan.Core.Internal.Domain.Entities.Events;

namespace LansaVan.Core.External.Resources
{
    internal static class InfoLogs
    {
        #region AnalyticsModule

        public static string AnalyticsSdkIsInitializing()
        {
            return "Analytics SDK is initializing...";
        }

        /// <summary>
        /// The tracking state is on a second, tab-indented line.
        /// </summary>
        public static string SdkNotActiveBecauseTrackingIsDisable()
        {
            return "SDK not active!\n\tTracking status is Disable!";
        }

        /// <summary>
        /// UserIdChangedTo and UserIdRenamedTo print the two ids in the same from-to order but with
        /// different wording.
        /// </summary>
        public static string UserIdChangedTo(string fromUserId, string toUserId)
        {
            return "The userId [" + fromUserId + "] changed to [" + toUserId + "]!";
        }

        public static string UserIdRenamedTo(string fromUserId, string toUserId)
        {
            return "UserId: [" + fromUserId + "] renamed to [" + toUserId + "]";
        }

        /// <summary>
        /// level comes before userId, so 3 and "u1" give "Set level [3] for user [u1]".
        /// </summary>
        public static string SetLevelForUser(long level, string userId)
        {
            return $"Set level [{level}] for user [{userId}]";
        }

        /// <summary>
        /// true prints "Enable" and false prints "Disable", the same wording TrackingStatusIs uses.
        /// </summary>
        public static string TrackingStatusIsAlready(bool value)
        {
            return "Tracking status is already " + (value ? "Enable" : "Disable");
        }

        public static string ActivateProgressionEvent(string name)
        {
            return "Activated ProgressionEvent: [" + name + "]";
        }

        public static string FinishProgressionEvent(string name)
        {
            return "The ProgressionEvent [" + name + "] is finished";
        }

        public static string TutorialStepIsSaved(long step)
        {
            return $"The tutorial step [{step}] is saved";
        }

        public static string ReferrerHasBeenSent()
        {
            return "The referrer has been sent";
        }

        public static string TrackingStatusIs(bool value)
        {
            return "Tracking status is " + (value ? "Enable" : "Disable");
        }

        #endregion

        #region UserCardModule

        /// <summary>
        /// value prints through its ToString, so a null reference leaves the brackets empty.
        /// </summary>
        public static string UserCardValueForKeyWasSet<T>(string key, T value)
        {
            return $"[User Card] Value [{value}] for the key [{key}] was set successfully";
        }

        public static string UserCardNewValueForKeyWasIncremented<T>(string key, T value)
        {
            return $"[User Card] New value [{value}] for the key [{key}] was successfully incremented";
        }

        /// <summary>
        /// keys is checked with Ensure, then joined with a comma and a space, so {"a","b"} gives
        /// "[a, b]".
        /// </summary>
        public static string UserCardPropertiesWereUnset(string[] keys)
        {
            Ensure.ArgumentNotNullOrEmpty(keys, nameof(keys));
            return "[User Card] Properties for keys [" + string.Join(", ", keys) + "] were successfully unset";
        }

        public static string UserCardDataWasCleared()
        {
            return "[User Card] All user data was successfully cleared";
        }

        #endregion

        #region Network

        /// <summary>
        /// The event is interpolated on its own line, so its text comes from the entity's ToString.
        /// </summary>
        public static string CreateNewEvent(IEventEntity eventData)
        {
            return $"Create a new event:\n{eventData}";
        }

        /// <summary>
        /// The same uuid appears in ReportHasBeenSent, which lets the two lines for one report be
        /// matched.
        /// </summary>
        public static string TryingToSendReport(string uuid)
        {
            return "Trying to send the Report [" + uuid + "]";
        }

        public static string ReportHasBeenSent(string uuid)
        {
            return "The report [" + uuid + "] has been sent successfully";
        }

        #endregion

        #region SendBufferedEventsOperation

        public static string SendBufferedEventForUser(string userId)
        {
            return "Send buffered events for user [" + userId + "]";
        }

        #endregion

        #region Storage

        /// <summary>
        /// Both versions are bracketed so empty strings still show, for example "[1.0] to [1.1]".
        /// </summary>
        public static string ApplicationVersionHasBeenChanged(string fromVersion, string toVersion)
        {
            return $"Application version has been changed from [{fromVersion}] to [{toVersion}]";
        }

        public static string UserHasBeenActivated(string userId)
        {
            return $"The [{userId}] user has been activated";
        }

        public static string UserHasBeenCreated(string userId)
        {
            return $"The [{userId}] user has been created";
        }

        #endregion

        #region Internal

        public static string ActivityHasBeenStarted()
        {
            return "Activity has been started";
        }

        public static string ActivityHasBeenStopped()
        {
            return "Activity has been stopped";
        }

        #endregion

        #region OgreLogViewer

        /// <summary>
        /// userDataJson is read without a null check, so a null argument throws
        /// NullReferenceException on the first property. Every interpolated line is built before
        /// its Append call, whether or not it is kept. Each line starts with a line feed and a tab,
        /// so the fields begin below the heading.
        /// </summary>
        public static string UserDataUpdated(string userId, UserDataJson userDataJson)
        {
            var builder = new StringBuilder();

            builder.AppendIfNotNull(userDataJson.PCount, $"\n\t PCount: {userDataJson.PCount}");
            builder.AppendIfNotNull(userDataJson.PSum, $"\n\t PSum: {userDataJson.PSum}");
            builder.AppendIfNotNull(userDataJson.Created, $"\n\t Created: {userDataJson.Created}");
            builder.AppendIfNotNull(userDataJson.NewUser, $"\n\t NewUser: {userDataJson.NewUser}");
            // FirstVersion is the one field passed to AppendIfNotNullOrEmpty instead of
            // AppendIfNotNull.
            builder.AppendIfNotNullOrEmpty(userDataJson.FirstVersion, "\n\t FirstVersion: " + userDataJson.FirstVersion);
            builder.AppendIfNotNull(userDataJson.PCapacity, $"\n\t PCapacity: {userDataJson.PCapacity}");
            builder.AppendIfNotNull(userDataJson.SBSCount, $"\n\t SBSCount: {userDataJson.SBSCount}");
            builder.AppendIfNotNull(userDataJson.SBSSum, $"\n\t SBSSum: {userDataJson.SBSSum}");
            builder.AppendIfNotNull(userDataJson.SBSStatus, $"\n\t SBSStatus: {userDataJson.SBSStatus}");
            builder.AppendIfNotNull(userDataJson.Channel, $"\n\t Channel: {userDataJson.Channel}");
            builder.AppendIfNotNull(userDataJson.Campaign, $"\n\t Campaign: {userDataJson.Campaign}");

            // The builder text follows the colon directly, and its own leading line feeds put each
            // field on a new line.
            return $"For [{userId}] user the updated backendUserInfo are:{builder}";
        }

        #endregion
    }
}
