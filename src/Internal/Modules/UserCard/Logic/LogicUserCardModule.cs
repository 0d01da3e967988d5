/*
 * Applies user-card reads and writes to the stored people values after the restriction layer has
 * cleaned the input. Every public call except the state properties and GetExcludeEvents first
 * asserts that the analytics logic is initialized, and throws if it is not. The state flags and
 * exclusion settings are read straight from the analytics logic. The cheater and tester keys are
 * routed to the analytics logic's Cheater and Tester calls instead of to the people service. Each
 * Set overload ends by comparing the stored custom-parameter count with the project limit and
 * flushes the card when the limit is exceeded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Services.Implementations;
using LansaVan.Core.External.Modules.UserCard;
using LansaVan.Core.External.Resources;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.Internal.Modules.Analytics.Logic;

namespace LansaVan.Core.Internal.Modules.UserCard.Logic
{
    internal class LogicUserCardModule : ILogicUserCardModule
    {
        /// <summary>
        /// Supplies the initialization, tracking and session flags, the Cheater and Tester calls
        /// and the people-event call used by ClearUser.
        /// </summary>
        private readonly ILogicAnalyticsModule analyticsLogic;
        private readonly IPeopleService peopleService;
        /// <summary>
        /// Supplies the user-card key limit that SendOvercountParams compares against.
        /// </summary>
        private readonly IProjectService projectService;

        public LogicUserCardModule(
            ILogicAnalyticsModule analyticsLogic,
            IPeopleService peopleService,
            IProjectService projectService)
        {
            Ensure.ArgumentNotNull(analyticsLogic, nameof(analyticsLogic));
            Ensure.ArgumentNotNull(peopleService, nameof(peopleService));
            Ensure.ArgumentNotNull(projectService, nameof(projectService));

            this.analyticsLogic = analyticsLogic;
            this.peopleService = peopleService;
            this.projectService = projectService;
        }

        #region ILogicUserCardModule

        public bool IsInitialized => this.analyticsLogic.IsInitialized;

        public bool IsTrackingAvailable => this.analyticsLogic.IsTrackingAvailable;

        public bool IsSessionActive => this.analyticsLogic.IsSessionActive;

        public ExcludeEvents GetExcludeEvents()
        {
            return this.analyticsLogic.GetExcludeEvents();
        }

        /// <summary>
        /// When tracking is unavailable, Get answers without touching the people service. A
        /// reserved key gets the empty value of its declared type: an empty string for string, 0L
        /// for long. Any other key, or a reserved key of another type, gets null.
        /// </summary>
        public Task<object> Get(string key)
        {
            AssertThatLogicIsInitialized();

            if (!IsTrackingAvailable)
            {
                if (UserCardKeys.All.Keys.Contains(key))
                {
                    var info = UserCardKeys.All[key];
                    if (info.Type == typeof(string))
                        return Task.FromResult((object)string.Empty);

                    if (info.Type == typeof(long))
                        return Task.FromResult((object)0L);
                }
                return Task.FromResult((object)null);
            }

            // With tracking available, the cheater and tester keys are never read back and always
            // yield null. Other keys return what TryGetAny finds, or null when it finds nothing.
            if (key == UserCardKeys.CHEATER || key == UserCardKeys.TESTER)
                return Task.FromResult((object)null);

            object people;
            return peopleService.TryGetAny(key, out people) ? Task.FromResult(people) : Task.FromResult((object)null);
        }

        /// <summary>
        /// Only a write that the people service reports as successful is logged.
        /// </summary>
        public Task Set(string key, bool value)
        {
            AssertThatLogicIsInitialized();

            Ensure.ArgumentNotNullOrEmpty(key, nameof(key));

            if (key == UserCardKeys.CHEATER)
            {
                analyticsLogic.Cheater(value);
            }
            else if (key == UserCardKeys.TESTER)
            {
                analyticsLogic.Tester(value);
            }
            else if (peopleService.SetValue(key, value))
            {
                Log.Info(this, InfoLogs.UserCardValueForKeyWasSet(key, value));
            }
            // This runs for every branch, including the cheater and tester ones and a rejected
            // write.
            SendOvercountParams();
            return Task.CompletedTask;
        }

        public Task Set(string key, long value)
        {
            AssertThatLogicIsInitialized();

            Ensure.ArgumentNotNullOrEmpty(key, nameof(key));
            if (peopleService.SetValue(key, value))
            {
                Log.Info(this, InfoLogs.UserCardValueForKeyWasSet(key, value));
            }

            SendOvercountParams();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The card is flushed once the number of stored custom parameters exceeds the project's
        /// user-card key count. With a limit of 10, a count of 11 sends the people card and then
        /// clears the custom parameters, while a count of exactly 10 does nothing. Sending comes
        /// before clearing so the pending values go out before they are dropped.
        /// </summary>
        private void SendOvercountParams()
        {
            var userCardKeyCount = this.projectService.GetUserCardKeyCount();

            if (peopleService.GetCustomParamsCount() > userCardKeyCount)
            {
                this.peopleService.SendPeopleCard();
                this.peopleService.ClearCustomParams();
            }
        }

        public Task Set(string key, double value)
        {
            AssertThatLogicIsInitialized();

            Ensure.ArgumentNotNullOrEmpty(key, nameof(key));
            if (peopleService.SetValue(key, value))
            {
                Log.Info(this, InfoLogs.UserCardValueForKeyWasSet(key, value));
            }

            SendOvercountParams();
            return Task.CompletedTask;
        }

        public Task Set(string key, string value)
        {
            AssertThatLogicIsInitialized();

            Ensure.ArgumentNotNullOrEmpty(key, nameof(key));
            // Unlike the numeric overloads, this overload also requires a non-empty value and
            // throws through Ensure otherwise.
            Ensure.ArgumentNotNullOrEmpty(value, nameof(value));
            if (peopleService.SetValue(key, value))
            {
                Log.Info(this, InfoLogs.UserCardValueForKeyWasSet(key, value));
            }
            SendOvercountParams();
            return Task.CompletedTask;
        }

        public Task Unset(params string[] keys)
        {
            AssertThatLogicIsInitialized();

            // Unset works on a copy so the reserved keys can be removed from the list without
            // changing the caller's array.
            var list = keys.ToList();
            if (list.Contains(UserCardKeys.CHEATER))
            {
                this.analyticsLogic.Cheater(false);
                list.Remove(UserCardKeys.CHEATER);
            }
            if (list.Contains(UserCardKeys.TESTER))
            {
                this.analyticsLogic.Tester(false);
                list.Remove(UserCardKeys.TESTER);
            }

            foreach (var item in list)
            {
                peopleService.SetNull(item);
            }

            // The log shows the keys as passed in, including any reserved keys handled above.
            Log.Info(this, InfoLogs.UserCardPropertiesWereUnset(keys));
            return Task.CompletedTask;
        }

        /// <summary>
        /// A missing key is created with the increment itself as its value, so incrementing an
        /// absent key by 5 stores 5.
        /// </summary>
        public Task Increment(string key, long value)
        {
            AssertThatLogicIsInitialized();

            if (!peopleService.Contains(key))
            {
                peopleService.SetValue(key, value);
                Log.Info(this, InfoLogs.UserCardValueForKeyWasSet(key, value));
            }
            else
            {
                long keyVal;
                // Only an existing long value can be incremented. Checked arithmetic turns
                // wrap-around into an OverflowException, so long.MaxValue plus 1 is logged as an
                // overflow and the stored value stays unchanged.
                if (peopleService.TryGetLong(key, out keyVal))
                {
                    try
                    {
                        var sumVal = checked(keyVal + value);

                        peopleService.SetValue(key, sumVal);
                        Log.Info(this, InfoLogs.UserCardNewValueForKeyWasIncremented(key, sumVal));
                    }
                    catch (System.OverflowException)
                    {
                        Log.Info(this, ErrorLogs.OverflowInIncrement(key));
                    }
                }
                else
                {
                    // The key already holds a value that is not a long. That value is left as it
                    // is and reported together with the rejected increment.
                    var any = peopleService.GetAny(key);
                    Log.Error(this, ErrorLogs.TypeDoesNotMatchInIncrement<object, long>(any, value));
                }
            }

            return Task.CompletedTask;
        }

        public Task Increment(string key, double value)
        {
            AssertThatLogicIsInitialized();

            if (!peopleService.Contains(key))
            {
                peopleService.SetValue(key, value);
                Log.Info(this, InfoLogs.UserCardValueForKeyWasSet(key, value));
            }
            else
            {
                double keyVal;
                if (peopleService.TryGetDouble(key, out keyVal))
                {
                    // Double addition does not throw, so the sum is tested instead: 1e308 plus
                    // 1e308 gives Infinity, which is logged and not stored.
                    var sumVal = keyVal + value;
                    if (double.IsNaN(sumVal) || double.IsInfinity(sumVal))
                    {
                        Log.Info(this, ErrorLogs.OverflowInIncrement(key));
                    }
                    else
                    {
                        peopleService.SetValue(key, sumVal);
                        Log.Info(this, InfoLogs.UserCardNewValueForKeyWasIncremented(key, sumVal));
                    }
                }
                else
                {
                    var any = peopleService.GetAny(key);
                    Log.Error(this, ErrorLogs.TypeDoesNotMatchInIncrement<object, double>(any, value));
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The stored people values are cleared and the IsNeedToClear flag is raised before the
        /// analytics logic is asked to try generating a people event. That call therefore runs with
        /// the cleared state already in place.
        /// </summary>
        public Task ClearUser()
        {
            AssertThatLogicIsInitialized();

            peopleService.Clear();
            peopleService.IsNeedToClear = true;

            Log.Info(this, InfoLogs.UserCardDataWasCleared());

            analyticsLogic.TryGeneratePeopleEvent(false);

            return Task.CompletedTask;
        }

        #endregion ILogicUserCardModule

        /// <summary>
        /// Unlike the restriction layer, which logs the problem and cancels the call, this check
        /// throws when the analytics logic is not initialized.
        /// </summary>
        private void AssertThatLogicIsInitialized()
        {
            if (!this.analyticsLogic.IsInitialized)
            {
                throw new Exception(ExceptionMessages.SdkIsNotInitialized());
            }
        }
    }
}
