/*
 * Builds warning message texts for user id changes, progression events, payments, tutorial steps,
 * backend identifiers and the current balance event. Each method concatenates or interpolates its
 * arguments into a fixed sentence. Where an action is refused, the consequence follows on a
 * second, tab-indented line, such as "Replace not possible!".
 */
namespace LansaVan.Core.External.Resources
{
    internal static class WarningLogs
    {
        #region AnalyticsModule

        public static string CurrentUserIdIsEqualToNewUserId(string userId)
        {
            return "The current userId is equal to the new userId [" + userId + "]!";
        }

        public static string UserIdMatchesDeviceId(string userId)
        {
            return "The userId matches the deviceId [" + userId + "]!\n\tSetting up a userId is not possible";
        }

        public static string CurrentUserIsAlreadyDefault()
        {
            return "The current user is already a default user";
        }

        public static string ReplaceNotPossibleBecauseUserIdNotFound(string userId)
        {
            return "The userId: [" + userId + "] not found!\n\tReplace not possible!";
        }

        /// <summary>
        /// The three replace messages share the "Replace not possible!" closing line and differ
        /// only in the reason.
        /// </summary>
        public static string ReplaceNotPossibleBecauseUserIdMatchesDeviceId(string userId)
        {
            return "The toUserId matches the deviceId [" + userId + "]!\n\tReplace not possible!";
        }

        public static string ReplaceNotPossibleBecauseFromUserIdIsEqualToNewUserId(string userId)
        {
            return "The fromUserId is equal to the toUserId [" + userId + "]!\n\tReplace not possible!";
        }

        public static string ProgressEventCantBeFinishedBecauseStartedProgressionEventDoesNotExist()
        {
            return "Progression event can't be finished!\n\tDoesn't have any started progression events";
        }

        /// <summary>
        /// Each name is bracketed on its own line, so an empty name is visible. For example, "lvl1"
        /// and "lvl2" show as "[lvl1]" and "[lvl2]".
        /// </summary>
        public static string ProgressEventCantBeFinishedBecauseEventNamesDoNotMatch(string startEventName,
            string finishEventName)
        {
            return "Progression event can't be finished!" +
                   "\n\tStarted progression event name is [" + startEventName + "]" +
                   "\n\tCurrent event name is [" + finishEventName + "]";
        }

        public static string RealPaymentWithIdIsAlreadyUsed(string orderId)
        {
            return "Real payment with [" + orderId + "] orderId is already used";
        }

        public static string TutorialStepIsAlreadyUsed(long step)
        {
            return $"Tutorial step [{step}] is already used";
        }

        #endregion

        #region BackendIdentifiers

        /// <summary>
        /// error is appended after the "BackendIdentifiers: " prefix unchanged.
        /// </summary>
        public static string BackendIdentifiers(string error)
        {
            return "BackendIdentifiers: " + error;
        }

        #endregion

        #region Network

        public static string CurrentBalanceIsAlreadySent()
        {
            return "The CurrentBalance event is already sent, in this game session";
        }

        #endregion
    }
}
