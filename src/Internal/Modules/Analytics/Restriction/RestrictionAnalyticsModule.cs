/*
 * Sits in front of an ILogicAnalyticsModule as a guarding layer: most public calls first check
 * that the SDK is initialized, then strip non-printing characters from string arguments, validate
 * them through IValidator, cap their lengths through IBounder, and only then forward the results
 * to the logic module. Validation results are folded into one boolean so that every argument is
 * checked and reported before a call is canceled with a logged message. After the argument checks,
 * event-style calls also consult tracking availability, the logic module's event exclusion
 * settings and session activity. Resource dictionaries pass through ValidateResources, which drops
 * bad entries and uses CurrencyValidator instances kept for the module's lifetime to cap how many
 * distinct currency names are accepted.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using LansaVan.Core.Internal.Logs;
using System.Linq;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Modules.Logging;
using LansaVan.Core.Internal.Restrictions;
using LansaVan.Core.Internal.Modules.Analytics.Logic;
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.Internal.Domain;

namespace LansaVan.Core.Internal.Modules.Analytics.Restriction
{
	internal class RestrictionAnalyticsModule : IRestrictionAnalyticsModule
	{
        /// <summary>
        /// Every state question (initialized, tracking available, session active, excluded events)
        /// is answered by this object, and every accepted call ends with a forward to it.
        /// </summary>
        private ILogicAnalyticsModule logic;
        /// <summary>
        /// Each validator method returns a bool that the callers combine; the message for a failed
        /// check comes from the validator, not from this class.
        /// </summary>
        private IValidator validator;
        private IBounder bounder;
        /// <summary>
        /// Each event family has its own CurrencyValidator, so the set of accepted currency names
        /// is counted separately per family. The set grows across calls and is never cleared here.
        /// </summary>
        private readonly CurrencyValidator virtualCurrencyValidator = new CurrencyValidator();
        private readonly CurrencyValidator levelUpValidator = new CurrencyValidator();
        private readonly CurrencyValidator currentBalanceValidator = new CurrencyValidator();
        /// <summary>
        /// Shared by the spent and earned dictionaries of FinishProgressionEvent, so names from
        /// both count toward one limit.
        /// </summary>
        private readonly CurrencyValidator finishProgressionValidator = new CurrencyValidator();

        /// <summary>
        /// All three collaborators are required. A null argument fails here at construction rather
        /// than on the first call.
        /// </summary>
        public RestrictionAnalyticsModule(ILogicAnalyticsModule logic, IValidator validator, IBounder bounder)
        {
            Ensure.ArgumentNotNull(logic, nameof(logic));
            Ensure.ArgumentNotNull(validator, nameof(validator));
            Ensure.ArgumentNotNull(bounder, nameof(bounder));

            this.logic = logic;
            this.validator = validator;
            this.bounder = bounder;
        }

        /// <summary>
        /// Drops the collaborator references. Any later call that reads logic, validator or bounder
        /// will throw NullReferenceException, so Release must be the last call made on the
        /// instance.
        /// </summary>
        public void Release()
        {
            logic = null;
            validator = null;
            bounder = null;
        }

        /// <summary>
        /// Forwarded without the initialization check that most other members perform.
        /// </summary>
        public string GetSdkFolderPath()
        {
            return logic.GetSdkFolderPath();
        }

        public string GetSdkVersion()
        {
            // When the SDK is not initialized, the getters log two errors (not initialized, then
            // canceled) and return a neutral default instead of throwing.
            if (!ValidateInitialization(nameof(GetSdkVersion)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(GetSdkVersion));
                return string.Empty;
            }
            return logic.GetSdkVersion();
        }

        /// <summary>
        /// Listener registration is forwarded without any state check, so it can happen before
        /// Initialize.
        /// </summary>
        public async Task SetIdentifiersListener(Action<long> listener)
        {
            await logic.SetIdentifiersListener(listener).ConfigureAwait(false);
        }

        public async Task SetInitializationCompleteCallback(Action callback)
        {
            await logic.SetInitializationCompleteCallback(callback).ConfigureAwait(false);
        }

        public async Task<string> GetDeviceId()
        {
            if (!ValidateInitialization(nameof(GetDeviceId)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(GetDeviceId));
                return string.Empty;
            }
            return await logic.GetDeviceId().ConfigureAwait(false);
        }

        public async Task<string> GetApplicationVersion()
        {
            if (!ValidateInitialization(nameof(GetApplicationVersion)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(GetApplicationVersion));
                return string.Empty;
            }
            return await logic.GetApplicationVersion().ConfigureAwait(false);
        }

        public async Task SetApplicationVersion(string applicationVersion)
        {
            if (!ValidateInitialization(nameof(SetApplicationVersion)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(SetApplicationVersion));
                return;
            }
            // Cleaning happens before the emptiness check, so a value made only of non-printing
            // characters counts as empty and cancels the call.
            applicationVersion = bounder.DeleteNonPrintCharacters(applicationVersion);

            // Both the check and the bounding run before the cancel decision; only the bounded
            // value (limit 64) is ever forwarded.
            var isNotEmpty = validator.NotNullOrEmpty(nameof(SetApplicationVersion), "The application version argument value", applicationVersion);
            var boundedApplicationVersion = bounder.MaxStringLength(nameof(SetApplicationVersion), "The application version argument value", applicationVersion, 64);
            if (!isNotEmpty)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(SetApplicationVersion));
                return;
            }
            await logic.SetApplicationVersion(boundedApplicationVersion).ConfigureAwait(false);
        }

        public async Task<string> GetUserId()
        {
            if (!ValidateInitialization(nameof(GetUserId)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(GetUserId));
                return string.Empty;
            }
            return await logic.GetUserId().ConfigureAwait(false);
        }

        public async Task SetUserId(string userId)
        {
            if (!ValidateInitialization(nameof(SetUserId)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(SetUserId));
                return;
            }
            string boundedUserId;
            // An exactly empty string skips cleaning and validation and is forwarded as empty.
            // Null is not equal to string.Empty, so it goes through the validating branch and
            // cancels there.
            if (userId != string.Empty)
            {
                userId = bounder.DeleteNonPrintCharacters(userId);
                var isNotEmpty = validator.NotNullOrEmpty(nameof(SetUserId), "The user id argument value", userId);
                boundedUserId = bounder.MaxStringLength(nameof(SetUserId), "The user id argument value", userId, 64);
                if (!isNotEmpty)
                {
                    NotifyThatMethodExecutionWasCanceled(nameof(SetUserId));
                    return;
                }
            }
            else
            {
                boundedUserId = string.Empty;
            }
            // The session check applies only while tracking is available. With tracking off, the
            // user id still reaches the logic module whether or not a session is active.
            if (logic.IsTrackingAvailable && !ValidateSessionActivity(nameof(SetUserId)))
                return;

            await logic.SetUserId(boundedUserId).ConfigureAwait(false);
        }

        public async Task ReplaceUserId(string fromUserId, string toUserId)
        {
            if (!ValidateInitialization(nameof(ReplaceUserId)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(ReplaceUserId));
                return;
            }
            fromUserId = bounder.DeleteNonPrintCharacters(fromUserId);
            toUserId = bounder.DeleteNonPrintCharacters(toUserId);

            // Both ids are checked before the combined test so that an empty from-id and an empty
            // to-id are reported in the same call.
            var isFromUserIdNotEmpty = validator.NotNullOrEmpty(nameof(ReplaceUserId), "The from user id argument value", fromUserId);
            var isToUserIdNotEmpty = validator.NotNullOrEmpty(nameof(ReplaceUserId), "The to user id argument value", toUserId);
            if (!isFromUserIdNotEmpty || !isToUserIdNotEmpty)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(ReplaceUserId));
                return;
            }

            if (logic.IsTrackingAvailable && !ValidateSessionActivity(nameof(ReplaceUserId)))
                return;

            // Here bounding to 64 characters happens only after the session check has passed.
            var boundedFromUserId = bounder.MaxStringLength(nameof(ReplaceUserId), "The from user id argument value", fromUserId, 64);
            var boundedToUserId = bounder.MaxStringLength(nameof(ReplaceUserId), "The to user id argument value", toUserId, 64);

            await logic.ReplaceUserId(boundedFromUserId, boundedToUserId).ConfigureAwait(false);
        }

        public async Task<int> GetCurrentLevel()
        {
            if (!ValidateInitialization(nameof(GetCurrentLevel)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(GetCurrentLevel));
                // A fallback of 1 matches the lowest level that SetCurrentLevel and Initialize
                // accept.
                return 1;
            }
            return await logic.GetCurrentLevel().ConfigureAwait(false);
        }

        public async Task SetCurrentLevel(int level)
        {
            if (!ValidateInitialization(nameof(SetCurrentLevel)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(SetCurrentLevel));
                return;
            }

            // Accepted levels run from 1 to int.MaxValue - 1. For example, 0 and int.MaxValue are
            // both rejected and the call is canceled.
            if (!validator.InInterval(nameof(SetCurrentLevel), "The level argument value", level, 1, int.MaxValue - 1))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(SetCurrentLevel));
                return;
            }

            if (logic.IsTrackingAvailable && !ValidateSessionActivity(nameof(SetCurrentLevel)))
                return;

            await logic.SetCurrentLevel(level).ConfigureAwait(false);
        }

        public async Task<bool> GetTrackingAvailability()
        {
            if (!ValidateInitialization(nameof(GetTrackingAvailability)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(GetTrackingAvailability));
                return false;
            }
            return await logic.GetTrackingAvailability().ConfigureAwait(false);
        }

        public async Task SetTrackingAvailability(bool value)
        {
            if (!ValidateInitialization(nameof(SetTrackingAvailability)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(SetTrackingAvailability));
                return;
            }
            await logic.SetTrackingAvailability(value).ConfigureAwait(false);
        }

        /// <summary>
        /// Allowed only before initialization. Once logic.IsInitialized is true, it logs an error
        /// and returns without forwarding.
        /// </summary>
        public async Task CoppaControlEnable()
        {
            if (logic.IsInitialized)
            {
                Log.Error(this, ValidationLogs.CallMethodBeforeInitialized(nameof(CoppaControlEnable)));
                return;
            }

            await logic.CoppaControlEnable();}

        public async Task Initialize(string appKey, ELogLevel logLevel, int? currentLevel, string userId, string applicationVersion, bool? trackingAvailable)
        {
            // A repeated Initialize call logs an error and returns without the canceled notice.
            if (logic.IsInitialized)
            {
                Log.Error(this, ValidationLogs.SdkIsAlreadyInitialized(nameof(Initialize)));
                return;
            }
            appKey = bounder.DeleteNonPrintCharacters(appKey);

            // The app key is the only required argument. It is cleaned, checked for emptiness and
            // capped at 255 characters.
            var isNotEmpty = validator.NotNullOrEmpty(nameof(Initialize), "The application key argument value", appKey);
            var boundedAppKey = bounder.MaxStringLength(nameof(Initialize), "The application key argument value", appKey, 255);

            // Optional arguments are validated only when supplied. The validator call sits on the
            // left of && so that it runs, and can report, even when an earlier check has already
            // failed.
            if (currentLevel.HasValue)
            {
                isNotEmpty = validator.InInterval(nameof(Initialize), "The current level argument value", currentLevel.Value, 1, int.MaxValue - 1) && isNotEmpty;
            }

            // A non-null user id or application version must be non-empty after cleaning and is
            // capped at 64 characters. Null passes through unchanged to the logic module.
            if (userId != null)
            {
                userId = bounder.DeleteNonPrintCharacters(userId);
                isNotEmpty = validator.NotEmpty(nameof(Initialize), "The user id argument value", userId) && isNotEmpty;
                userId = bounder.MaxStringLength(nameof(Initialize), "The user id argument value", userId, 64);
            }

            if (applicationVersion != null)
            {
                applicationVersion = bounder.DeleteNonPrintCharacters(applicationVersion);
                isNotEmpty = validator.NotEmpty(nameof(Initialize), "The application version argument value", applicationVersion) && isNotEmpty;
                applicationVersion = bounder.MaxStringLength(nameof(Initialize), "The application version argument value", applicationVersion, 64);
            }
            if (!isNotEmpty)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Initialize));
                return;
            }
            // trackingAvailable and logLevel are forwarded without any check here.
            await logic.Initialize(boundedAppKey, logLevel, currentLevel, userId, applicationVersion, trackingAvailable).ConfigureAwait(false);
        }

        public async Task SendBufferedEvents()
        {
            // The || chain short-circuits, so only the first failing state check logs its own
            // error before the canceled notice. For example, when the SDK is not initialized,
            // tracking and session state are not consulted.
            if (!ValidateInitialization(nameof(SendBufferedEvents))
                || !ValidateTracking(nameof(SendBufferedEvents))
                || !ValidateSessionActivity(nameof(SendBufferedEvents)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(SendBufferedEvents));
                return;
            }
            await logic.SendBufferedEvents().ConfigureAwait(false);
        }

        public async Task StartActivity()
        {
            if (!ValidateInitialization(nameof(StartActivity))
                || !ValidateTracking(nameof(StartActivity)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(StartActivity));
                return;
            }

            // Starting an already active session is only a warning and produces no canceled
            // notice; StopActivity mirrors this for an inactive session.
            if (logic.IsSessionActive)
            {
                Log.Warning(this, ValidationLogs.SessionIsAlreadyActive(nameof(StartActivity)));
                return;
            }
            await logic.StartActivity().ConfigureAwait(false);
        }
        
        public async Task StopActivity()
        {
            if (!ValidateInitialization(nameof(StopActivity))
                || !ValidateTracking(nameof(StopActivity)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(StopActivity));
                return;
            }

            if (!logic.IsSessionActive)
            {
                Log.Warning(this, ValidationLogs.SessionIsAlreadyInactive(nameof(StopActivity)));
                return;
            }
            await logic.StopActivity().ConfigureAwait(false);
        }

        public async Task CustomEvent(string eventName, IReadOnlyDictionary<string, object> parameters)
        {
            // A null dictionary throws here, before the initialization check, instead of canceling
            // quietly.
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            if (!ValidateInitialization(nameof(CustomEvent)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(CustomEvent));
                return;
            }

            eventName = bounder.DeleteNonPrintCharacters(eventName);

            var isNotEmpty = validator.NotNullOrEmpty(nameof(CustomEvent), "The custom event name", eventName);
            var boundedEventName = bounder.MaxStringLength(nameof(CustomEvent), "The custom event name", eventName, 72);

            // Bad entries are left out of the forwarded dictionary without canceling the event.
            // Only an empty event name cancels.
            var boundedParameters = new Dictionary<string, object>();
            foreach (var item in parameters)
            {
                // Each key is cleaned and capped at 32 characters before validation. Two keys that
                // end up identical after this collide, and the later one overwrites the earlier in
                // boundedParameters.
                var parameterKeyName = "The key of the parameters dictionary";
                var boundedKey = bounder.DeleteNonPrintCharacters(item.Key);
                boundedKey = bounder.MaxStringLength(nameof(CustomEvent), parameterKeyName, boundedKey, 32);
                var parameterValueExpression = $"The value of the parameters dictionary by [{boundedKey}] key";
                var isParameterKeyNotNullOrEmpty = validator.NotNullOrEmpty(nameof(CustomEvent), parameterKeyName, boundedKey);
                var isValueNotNull = validator.NotNull(nameof(CustomEvent), parameterValueExpression, item.Value);
                if (isParameterKeyNotNullOrEmpty && isValueNotNull)
                {
                    // Only values boxed exactly as bool, long, double or string are accepted. For
                    // example, a boxed int matches none of the cases and throws
                    // ArgumentOutOfRangeException, which aborts the whole call.
                    switch (item.Value)
                    {
                        case bool valueBool:
                            boundedParameters[boundedKey] = valueBool;
                            break;
                        case long valueLong:
                            {
                                // continue inside the switch moves on to the next dictionary
                                // entry, so a failing value is skipped rather than stored.
                                if (!validator.InInterval(nameof(CustomEvent), parameterValueExpression, valueLong, long.MinValue, long.MaxValue))
                                    continue;
                                boundedParameters[boundedKey] = valueLong;
                            }
                            break;
                        case double valueDouble:
                            {
                                if (!validator.InInterval(nameof(CustomEvent), parameterValueExpression, valueDouble, double.MinValue, double.MaxValue))
                                    continue;
                                boundedParameters[boundedKey] = valueDouble;
                            }
                            break;
                        case string valueString:
                            {
                                // String values are cleaned, must be non-empty afterwards, and are
                                // capped at 255 characters.
                                var boundedValue = bounder.DeleteNonPrintCharacters(valueString);
                                if (!validator.NotNullOrEmpty(nameof(CustomEvent), parameterValueExpression, boundedValue))
                                    continue;
                                boundedValue = bounder.MaxStringLength(nameof(CustomEvent), parameterValueExpression, boundedValue, 255);
                                boundedParameters[boundedKey] = boundedValue;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("Value");
                    }
                }
            }

            if (!isNotEmpty)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(CustomEvent));
                return;
            }

            // These checks log their own errors, so a failure here returns without the canceled
            // notice. The exclusion test uses the cleaned but not yet bounded event name.
            if (!ValidateTracking(nameof(CustomEvent))
            || !ValidateEventExcluding(nameof(CustomEvent), EventsConstants.CUSTOM_EVENT, eventName)
            || !ValidateSessionActivity(nameof(CustomEvent)))
            {
                return;
            }

            await logic.CustomEvent(boundedEventName, boundedParameters).ConfigureAwait(false);
        }

        public async Task StartProgressionEvent(string eventName, int? difficulty, string source)
        {
            if (!ValidateInitialization(nameof(StartProgressionEvent)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(StartProgressionEvent));
                return;
            }

            eventName = bounder.DeleteNonPrintCharacters(eventName);
            var isNotEmpty = validator.NotNullOrEmpty(nameof(StartProgressionEvent), "The event name argument value", eventName);
            var boundedEventName = bounder.MaxStringLength(nameof(StartProgressionEvent), "The event name argument value", eventName, 40);

            if (difficulty.HasValue)
            {
                // The difficulty is combined only when supplied; a null difficulty reaches the
                // logic module as null.
                isNotEmpty = validator.InInterval(nameof(StartProgressionEvent), "The difficulty parameter value", difficulty.Value, int.MinValue, int.MaxValue) && isNotEmpty;
            }

            source = bounder.DeleteNonPrintCharacters(source);

            // Unlike the event name, the source goes through NotEmpty rather than NotNullOrEmpty.
            isNotEmpty = validator.NotEmpty(nameof(StartProgressionEvent), "The source parameter value", source) && isNotEmpty;
            var boundedSource = bounder.MaxStringLength(nameof(StartProgressionEvent), "The source parameter value", source, 40);

            if (!isNotEmpty)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(StartProgressionEvent));
                return;
            }

            // Only the blanket exclude-all flag is checked, not a per-event list. Tracking is not
            // required, and the session must be active only while tracking is available.
            if (!ValidateAllEventsExcluding(nameof(StartProgressionEvent)))
                return;

            if (logic.IsTrackingAvailable && !ValidateSessionActivity(nameof(StartProgressionEvent)))
                return;

            await logic.StartProgressionEvent(boundedEventName, difficulty, boundedSource);
        }

        public async Task FinishProgressionEvent(string eventName, bool successfulCompletion, int duration, IReadOnlyDictionary<string, long> spent, IReadOnlyDictionary<string, long> earned)
        {
            if (!ValidateInitialization(nameof(FinishProgressionEvent)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(FinishProgressionEvent));
                return;
            }
            eventName = bounder.DeleteNonPrintCharacters(eventName);
            var isNotEmpty = validator.NotNullOrEmpty(nameof(FinishProgressionEvent), "The event name argument value", eventName);
            var boundedEventName = bounder.MaxStringLength(nameof(FinishProgressionEvent), "The event name argument value", eventName, 40);
            // Duration must be non-negative.
            isNotEmpty = validator.InInterval(nameof(FinishProgressionEvent), "The duration parameter value", duration, 0L, long.MaxValue) && isNotEmpty;
            // A missing dictionary is treated as empty, so the event is still sent with no
            // resources.
            if (spent == null)
                spent = new Dictionary<string, long>();
            // Spent and earned entries need positive values and keys of at most 24 characters.
            // Failing entries are dropped, but the event itself is not canceled for them.
            var boundedSpent = ValidateResources(nameof(FinishProgressionEvent), "spent dictionary", spent, finishProgressionValidator, 24, (1, long.MaxValue));

            if (earned == null)
                earned = new Dictionary<string, long>();
            var boundedEarned = ValidateResources(nameof(FinishProgressionEvent), "earned dictionary", earned, finishProgressionValidator, 24, (1, long.MaxValue));

            if (!isNotEmpty)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(FinishProgressionEvent));
                return;
            }

            if (!ValidateAllEventsExcluding(nameof(FinishProgressionEvent)))
                return;

            if (logic.IsTrackingAvailable && !ValidateSessionActivity(nameof(FinishProgressionEvent)))
                return;

            await logic.FinishProgressionEvent(boundedEventName, successfulCompletion, duration, boundedSpent, boundedEarned);
        }

        public async Task VirtualCurrencyPayment(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            // Wraps the single price into a one-entry resources dictionary. A null currency name
            // makes the collection initializer throw before any validation runs.
            await VirtualCurrencyPayment(purchaseId, purchaseType, purchaseAmount, new Dictionary<string, int>
            {
                {purchaseCurrency, purchasePrice},
            });
        }

        public async Task VirtualCurrencyPayment(string purchaseId, string purchaseType, int purchaseAmount, IReadOnlyDictionary<string, int> resources)
        {
            // Null resources throw immediately; invalid entries inside the dictionary are only
            // filtered out.
            Ensure.ArgumentNotNull(resources, nameof(resources));

            if (!ValidateInitialization(nameof(VirtualCurrencyPayment)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(VirtualCurrencyPayment));
                return;
            }
            purchaseId = bounder.DeleteNonPrintCharacters(purchaseId);
            purchaseType = bounder.DeleteNonPrintCharacters(purchaseType);

            var isNotEmpty = validator.NotNullOrEmpty(nameof(VirtualCurrencyPayment), "The purchase identifier", purchaseId);
            isNotEmpty = validator.NotNullOrEmpty(nameof(VirtualCurrencyPayment), "The purchase type", purchaseType) && isNotEmpty;
            isNotEmpty = validator.InInterval(nameof(VirtualCurrencyPayment), "The purchase amount", purchaseAmount, 1, int.MaxValue) && isNotEmpty;

            // Amounts are widened to long so that the shared ValidateResources can be reused,
            // checked to lie between 1 and int.MaxValue, then narrowed back with Convert.ToInt32,
            // which cannot overflow inside that range. For example, {gold: 50, gems: 0} keeps only
            // gold.
            var boundedResources = ValidateResources(nameof(VirtualCurrencyPayment), "resources dictionary", resources.ToDictionary(x => x.Key, x => Convert.ToInt64(x.Value)), virtualCurrencyValidator, 24, (1, int.MaxValue)).ToDictionary(x => x.Key, x => Convert.ToInt32(x.Value));
            // If filtering removed every entry, the payment is canceled. The purchase needs at
            // least one valid priced resource.
            isNotEmpty = validator.NotEmpty(nameof(VirtualCurrencyPayment), "The bounded resource dictionary", boundedResources) && isNotEmpty;

            // The purchase id is capped at 32 characters and the purchase type at 96; both are
            // computed even when the call is later canceled.
            var boundedPurchaseId = bounder.MaxStringLength(nameof(VirtualCurrencyPayment), "The purchase identifier", purchaseId, 32);
            var boundedPurchaseType = bounder.MaxStringLength(nameof(VirtualCurrencyPayment), "The purchase type", purchaseType, 96);

            if (!isNotEmpty)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(VirtualCurrencyPayment));
                return;
            }

            if (!ValidateTracking(nameof(VirtualCurrencyPayment))
            || !ValidateAllEventsExcluding(nameof(VirtualCurrencyPayment))
            || !ValidateSessionActivity(nameof(VirtualCurrencyPayment)))
            {
                return;
            }

            await logic.VirtualCurrencyPayment(boundedPurchaseId, boundedPurchaseType, purchaseAmount, boundedResources).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a new dictionary holding only entries whose value lies in valueInterval, whose
        /// cleaned key is non-empty, and whose bounded key passes the currency limit. All validator
        /// calls are made before the decision, so every problem in an entry is reported.
        /// </summary>
        private Dictionary<string, long> ValidateResources(string method, string resourcesName,
            IReadOnlyDictionary<string, long> resources, CurrencyValidator currencyValidator, int keyLength,
            (long, long) valueInterval)
        {
            var validatedResources = new Dictionary<string, long>();
            foreach (var item in resources)
            {
                var validatedResourceKey = bounder.DeleteNonPrintCharacters(item.Key);
                var keyExpression = $"The [{validatedResourceKey}] key of the {resourcesName}";
                var valueExpression = $"The value of the {resourcesName}";
                var isResourceKeyNotEmpty = validator.NotNullOrEmpty(method, keyExpression, validatedResourceKey);
                var isResourceValueInInterval = validator.InInterval(method, valueExpression, item.Value, valueInterval.Item1, valueInterval.Item2);
                // The key is capped at keyLength after cleaning. Entries whose bounded keys
                // coincide overwrite one another, and the last one wins.
                var boundedResourceKey = bounder.MaxStringLength(method, keyExpression, validatedResourceKey, keyLength);

                if (isResourceValueInInterval)
                {
                    // ValidateResourceKey is called last, after && short-circuiting, so an entry
                    // already rejected for its value or key does not use up a currency slot.
                    if (isResourceKeyNotEmpty && boundedResourceKey != null && ValidateResourceKey(currencyValidator, boundedResourceKey))
                    {
                        validatedResources[boundedResourceKey] = item.Value;
                    }
                }
            }
            return validatedResources;
        }

        /// <summary>
        /// Admits currency names up to the limit given by validator.NumberOfCurrencies. Known names
        /// always pass, and new names are recorded until the set is full. Example with a limit of
        /// 2: gold and gems are accepted, coins is then rejected, and gold still passes.
        /// </summary>
        private bool ValidateResourceKey(CurrencyValidator currencyValidator, string boundedKey)
        {
            // With no limit configured, every key passes and nothing is recorded. Keys accepted
            // while unlimited therefore do not count if a limit appears later.
            if (validator.NumberOfCurrencies == null)
                return true;

            if (currencyValidator.ValidCurrencies.Contains(boundedKey))
                return true;

            var numberOfCurrencies = validator.NumberOfCurrencies.Value;

            // Once the set holds the limit, any unseen name is refused and that entry is dropped
            // from the result.
            if (currencyValidator.ValidCurrencies.Count >= numberOfCurrencies)
                return false;

            currencyValidator.ValidCurrencies.Add(boundedKey);

            return true;
        }

        public async Task CurrencyAccrual(EAccrualType type, string source, string name, int amount)
        {
            if (!ValidateInitialization(nameof(CurrencyAccrual)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(CurrencyAccrual));
                return;
            }
            source = bounder.DeleteNonPrintCharacters(source);
            name = bounder.DeleteNonPrintCharacters(name);

            var isNotEmpty = validator.NotNullOrEmpty(nameof(CurrencyAccrual), "The source", source);
            isNotEmpty = validator.NotNullOrEmpty(nameof(CurrencyAccrual), "The currency name", name) && isNotEmpty;
            // The amount must be at least 1. The currency name here is capped at 24 characters but
            // is not checked against any CurrencyValidator set.
            isNotEmpty = validator.InInterval(nameof(CurrencyAccrual), "The currency amount", amount, 1, int.MaxValue) && isNotEmpty;

            var boundedSource = bounder.MaxStringLength(nameof(CurrencyAccrual), "The source", source, 32);
            var boundedName = bounder.MaxStringLength(nameof(CurrencyAccrual), "The currency name", name, 24);

            if (!isNotEmpty)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(CurrencyAccrual));
                return;
            }

            if (!ValidateTracking(nameof(CurrencyAccrual))
            || !ValidateAllEventsExcluding(nameof(CurrencyAccrual))
            || !ValidateSessionActivity(nameof(CurrencyAccrual)))
            {
                return;
            }

            await logic.CurrencyAccrual(type, boundedSource, boundedName, amount).ConfigureAwait(false);
        }

        public async Task Tutorial(int step)
        {
            if (!ValidateInitialization(nameof(Tutorial)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Tutorial));
                return;
            }

            // The step may be as low as -2, so the values -2, -1 and 0 are allowed alongside
            // positive steps.
            if (!validator.InInterval(nameof(Tutorial), "The step argument value", step, -2, int.MaxValue))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Tutorial));
                return;
            }

            // Precedence makes this A || (B && C): an excluded step returns, and otherwise the
            // call returns only when tracking is available and the session is inactive. Exclusion
            // entries are compared with the step after conversion to int.
            if (!ValidateEventExcluding(nameof(Tutorial), EventsConstants.TUTORIAL, step)
                || logic.IsTrackingAvailable && !ValidateSessionActivity(nameof(Tutorial)))
                return;

            await logic.Tutorial(step).ConfigureAwait(false);
        }

        public async Task LevelUp(int level, IReadOnlyDictionary<string, long> balances)
        {
            Ensure.ArgumentNotNull(balances, nameof(balances));

            if (!ValidateInitialization(nameof(LevelUp)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(LevelUp));
                return;
            }

            // Only the level can cancel the call; invalid balance entries are dropped, and an
            // empty balance dictionary is still forwarded.
            var isNotEmpty = validator.InInterval(nameof(LevelUp), "The level argument value", level, 1, int.MaxValue - 1);

            var boundedBalances = ValidateResources(nameof(LevelUp), "balances dictionary", balances, levelUpValidator, 24, (long.MinValue, long.MaxValue));

            if (!isNotEmpty)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(LevelUp));
                return;
            }

            // Here the session check comes before the exclude-all check, the reverse of the order
            // used in StartProgressionEvent.
            if (logic.IsTrackingAvailable && !ValidateSessionActivity(nameof(LevelUp)))
                return;

            if (!ValidateAllEventsExcluding(nameof(LevelUp)))
                return;

            await logic.LevelUp(level, boundedBalances).ConfigureAwait(false);
        }

        public async Task CurrentBalance(IReadOnlyDictionary<string, long> balance)
        {
            Ensure.ArgumentNotNull(balance, nameof(balance));

            if (!ValidateInitialization(nameof(CurrentBalance)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(CurrentBalance));
                return;
            }
            // Balances may take any long value, including negatives, so entries are dropped only
            // for bad keys or the currency limit.
            var boundedBalance = ValidateResources(nameof(CurrentBalance), "balances dictionary", balance, currentBalanceValidator, 24, (long.MinValue, long.MaxValue));

            // Unlike LevelUp, an empty result after filtering cancels the call.
            if (!validator.NotEmpty(nameof(CurrentBalance), "The balance parameter value", boundedBalance))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(CurrentBalance));
                return;
            }

            if (!ValidateTracking(nameof(CurrentBalance))
            || !ValidateAllEventsExcluding(nameof(CurrentBalance))
            || !ValidateSessionActivity(nameof(CurrentBalance)))
            {
                return;
            }

            await logic.CurrentBalance(boundedBalance).ConfigureAwait(false);
        }

        public async Task RealCurrencyPayment(string orderId, double price, string productId, string currencyCode)
        {
            if (!ValidateInitialization(nameof(RealCurrencyPayment)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(RealCurrencyPayment));
                return;
            }
            orderId = bounder.DeleteNonPrintCharacters(orderId);
            productId = bounder.DeleteNonPrintCharacters(productId);
            currencyCode = bounder.DeleteNonPrintCharacters(currencyCode);

            var isNotEmpty = validator.NotNullOrEmpty(nameof(RealCurrencyPayment), "The order id argument value", orderId);
            isNotEmpty = validator.InInterval(nameof(RealCurrencyPayment), "The price argument value", price, double.MinValue, double.MaxValue) && isNotEmpty;
            isNotEmpty = validator.NotNullOrEmpty(nameof(RealCurrencyPayment), "The product id argument value", productId) && isNotEmpty;
            // The currency code must be non-null and exactly three characters long after cleaning.
            // Because its length is fixed, it is forwarded without bounding.
            isNotEmpty = validator.NotNullAndLengthIsEqual(nameof(RealCurrencyPayment), "The currency code parameter value", currencyCode, 3) && isNotEmpty;

            if (!isNotEmpty)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(RealCurrencyPayment));
                return;
            }

            // Bounding happens only after the cancel check: the order id is capped at 65
            // characters and the product id at 255.
            var boundedOrderId = bounder.MaxStringLength(nameof(RealCurrencyPayment), "The order id argument value", orderId, 65);
            var boundedProductId = bounder.MaxStringLength(nameof(RealCurrencyPayment), "The product id argument value", productId, 255);

            if (!ValidateAllEventsExcluding(nameof(RealCurrencyPayment)))
                return;

            if (logic.IsTrackingAvailable && !ValidateSessionActivity(nameof(RealCurrencyPayment)))
                return;

            await logic.RealCurrencyPayment(boundedOrderId, price, boundedProductId, currencyCode).ConfigureAwait(false);
        }

        public async Task SocialNetworkConnect(string socialNetwork)
        {
            if (!ValidateInitialization(nameof(SocialNetworkConnect)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(SocialNetworkConnect));
                return;
            }
            socialNetwork = bounder.DeleteNonPrintCharacters(socialNetwork);

            var isNotEmpty = validator.NotNullOrEmpty(nameof(SocialNetworkConnect), "The social network name argument value", socialNetwork);
            var boundedSocialNetwork = bounder.MaxStringLength(nameof(SocialNetworkConnect), "The social network name argument value", socialNetwork, 24);
            if (!isNotEmpty)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(SocialNetworkConnect));
                return;
            }

            // The exclusion check compares the cleaned social network name against the list for
            // the connect event key, so specific networks can be blocked individually.
            if (!ValidateTracking(nameof(SocialNetworkConnect))
            || !ValidateEventExcluding(nameof(SocialNetworkConnect), EventsConstants.SOCIAL_NETWORK_CONNECT, socialNetwork)
            || !ValidateSessionActivity(nameof(SocialNetworkConnect)))
            {
                return;
            }

            await logic.SocialNetworkConnect(boundedSocialNetwork).ConfigureAwait(false);
        }

        public async Task SocialNetworkPost(string socialNetwork, string postReason)
        {
            if (!ValidateInitialization(nameof(SocialNetworkPost)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(SocialNetworkPost));
                return;
            }
            socialNetwork = bounder.DeleteNonPrintCharacters(socialNetwork);
            postReason = bounder.DeleteNonPrintCharacters(postReason);

            var isNotEmpty = validator.NotNullOrEmpty(nameof(SocialNetworkPost), "The social network name argument value", socialNetwork);
            isNotEmpty = validator.NotNullOrEmpty(nameof(SocialNetworkPost), "The post reason argument value", postReason) && isNotEmpty;

            var boundedSocialNetwork = bounder.MaxStringLength(nameof(SocialNetworkPost), "The social network name argument value", socialNetwork, 24);
            var boundedPostReason = bounder.MaxStringLength(nameof(SocialNetworkPost), "The post reason argument value", postReason, 32);

            if (!isNotEmpty)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(SocialNetworkPost));
                return;
            }

            if (!ValidateTracking(nameof(SocialNetworkPost))
            || !ValidateEventExcluding(nameof(SocialNetworkPost), EventsConstants.SOCIAL_NETWORK_POST, socialNetwork)
            || !ValidateSessionActivity(nameof(SocialNetworkPost)))
            {
                return;
            }

            await logic.SocialNetworkPost(boundedSocialNetwork, boundedPostReason).ConfigureAwait(false);
        }

        public async Task Referrer(IReadOnlyDictionary<EReferralProperty, string> utmData)
        {
            if (!ValidateInitialization(nameof(Referrer)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Referrer));
                return;
            }
            var validatedData = new Dictionary<EReferralProperty, string>();
            foreach (var item in utmData)
            {
                // The message text embeds the raw value before cleaning, so it shows what the
                // caller actually passed.
                var valueExpression = string.Format("The [{0}] value of the utm data dictionary by [{1}] key", item.Value, item.Key);
                var validatedValue = bounder.DeleteNonPrintCharacters(item.Value);
                var isValueNotEmpty = validator.NotNullOrEmpty(nameof(Referrer), valueExpression, validatedValue);
                validatedValue = bounder.MaxStringLength(nameof(Referrer), valueExpression, validatedValue, 255);
                // Entries with values that are empty after cleaning are dropped; the call is
                // canceled only if no entries remain.
                if (isValueNotEmpty)
                {
                    validatedData[item.Key] = validatedValue;
                }
            }

            if (!validator.NotEmpty(nameof(Referrer), "The referrer argument value", validatedData))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Referrer));
                return;
            }

            if (!ValidateTracking(nameof(Referrer))
                || !ValidateAllEventsExcluding(nameof(Referrer))
                || !ValidateSessionActivity(nameof(Referrer)))
            {
                return;
            }

            await logic.Referrer(validatedData).ConfigureAwait(false);
        }

        public async Task AdImpression(string network, double revenue, string placement, string unit)
        {
            // All state checks run before any argument work, and the first failure also logs the
            // canceled notice.
            if (!ValidateInitialization(nameof(AdImpression))
            || !ValidateTracking(nameof(AdImpression))
            || !ValidateSessionActivity(nameof(AdImpression))
            || !ValidateAllEventsExcluding(nameof(AdImpression)))
            {
                NotifyThatMethodExecutionWasCanceled(nameof(AdImpression));
                return;
            }

            network = bounder.DeleteNonPrintCharacters(network);
            placement = bounder.DeleteNonPrintCharacters(placement);
            unit = bounder.DeleteNonPrintCharacters(unit);

            // Only the network and the revenue are validated. Revenue must be zero or more, while
            // placement and unit may be empty and are only capped at 100 characters.
            var isValidatedParameters = validator.NotNullOrEmpty(nameof(AdImpression), "The network argument value", network);
            isValidatedParameters = validator.InInterval(nameof(AdImpression), "The revenue argument value", revenue, 0d, double.MaxValue) && isValidatedParameters;

            if (!isValidatedParameters)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(AdImpression));
                return;
            }

            var boundedNetwork = bounder.MaxStringLength(nameof(AdImpression), "The network argument value", network, 100);
            var boundedPlacement = bounder.MaxStringLength(nameof(AdImpression), "The placement argument value", placement, 100);
            var boundedUnit = bounder.MaxStringLength(nameof(AdImpression), "The unit argument value", unit, 100);

            await logic.AdImpression(boundedNetwork, revenue, boundedPlacement, boundedUnit).ConfigureAwait(false);
        }

        #region Private

        /// <summary>
        /// The Validate* helpers each log one specific error and return false. The caller decides
        /// whether to add the canceled notice.
        /// </summary>
        private bool ValidateInitialization(string method)
        {
            if (!logic.IsInitialized)
            {
                Log.Error(this, ValidationLogs.SdkIsNotInitializedYet(method));
                return false;
            }
            return true;
        }

        private bool ValidateTracking(string method)
        {
            if (!logic.IsTrackingAvailable)
            {
                Log.Error(this, ValidationLogs.TrackingIsNotAvailable(method));
                return false;
            }
            return true;
        }

        private bool ValidateSessionActivity(string method)
        {
            if (!logic.IsSessionActive)
            {
                Log.Error(this, ValidationLogs.SessionIsNotActive(method));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Blocks only when the exclusion settings mark every event as excluded. Missing settings
        /// mean nothing is excluded.
        /// </summary>
        private bool ValidateAllEventsExcluding(string method)
        {
            var exclusions = logic.GetExcludeEvents();
            if (exclusions != null && exclusions.All)
            {
                Log.Warning(this, ValidationLogs.AllEventsAreExcluded());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides whether one event, optionally narrowed by an argument value, is excluded.
        /// Missing settings allow the event, and an exclude-all flag blocks it.
        /// </summary>
        private bool ValidateEventExcluding<TParameter>(string method, string eventKey, TParameter parameter) where TParameter : IComparable<TParameter>, IConvertible
        {
            Ensure.ArgumentNotNullOrEmpty(eventKey, nameof(eventKey));
            Ensure.ArgumentNotNull(parameter, nameof(parameter));

            var exclusions = logic.GetExcludeEvents();
            if (exclusions == null)
                return true;

            if (exclusions.All)
            {
                Log.Warning(this, ValidationLogs.AllEventsAreExcluded());
                return false;
            }

            if (exclusions.Events != null && exclusions.Events.ContainsKey(eventKey) && exclusions.Events[eventKey] != null)
            {
                // A listed event key with an empty list means the event is excluded for every
                // argument value.
                if (exclusions.Events[eventKey].Count == 0)
                {
                    Log.Warning(this, ValidationLogs.EventWithCodeIsExcluded(eventKey));
                    return false;
                }

                // Otherwise each convertible entry is converted to TParameter and compared with
                // the argument. For example, a stored entry 3 blocks Tutorial(3). Entries that are
                // not IConvertible are skipped, and a failed conversion propagates out of
                // Convert.ChangeType.
                foreach (var item in exclusions.Events[eventKey])
                {
                    if (item is IConvertible eventCodeValue)
                    {
                        var type = typeof(TParameter);
                        var eventCode = (TParameter)Convert.ChangeType(eventCodeValue, type);
                        if (parameter.Equals(eventCode))
                        {
                            Log.Warning(this, ValidationLogs.EventWithCodeAndArgumentIsExcluded(eventKey, parameter));
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Logs the shared canceled message for the named method; it does not throw or change any
        /// state.
        /// </summary>
        private void NotifyThatMethodExecutionWasCanceled(string method)
        {
            Log.Error(this, ValidationLogs.ExecutionOfMethodWasCanceled(method));
        }

        #endregion
    }
}
