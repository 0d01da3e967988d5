/*
 * Decides whether each user-card call may reach the logic layer. Most methods check
 * initialization, strip non-printing characters, cap keys at 64 characters, lower-case keys that
 * match a reserved key, and validate the arguments. String values are capped at 255 characters.
 * Any failing check is logged, after which the method logs a cancellation and returns without
 * calling the logic layer. Writes are also dropped when the exclude-events settings exclude the
 * people event or the key.
 */
using System.Linq;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.Internal.Domain;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Modules.UserCard.Logic;
using LansaVan.Core.External.Modules.UserCard;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using LansaVan.Core.Internal.Restrictions;

namespace LansaVan.Core.Internal.Modules.UserCard.Restriction
{
    internal class RestrictionUserCardModule : IRestrictionUserCardModule
    {
        /// <summary>
        /// Besides handling the calls that pass, the logic layer supplies the initialization flag
        /// and the exclude-events settings read by the checks below.
        /// </summary>
        private readonly ILogicUserCardModule logic;

        private readonly IValidator validator;
        private readonly IBounder bounder;

        public RestrictionUserCardModule(
            ILogicUserCardModule logic, 
            IValidator validator, 
            IBounder bounder)
        {
            Ensure.ArgumentNotNull(logic, nameof(logic));
            Ensure.ArgumentNotNull(validator, nameof(validator));
            Ensure.ArgumentNotNull(bounder, nameof(bounder));

            this.logic = logic;

            this.validator = validator;
            this.bounder = bounder;
        }

        public async Task<object> Get(string key)
        {
            // validation
            var resultOfValidation = ValidateInitialization(nameof(Get));

            key = this.bounder.DeleteNonPrintCharacters(key);
            key = this.ToLowerIfRestrictedKey(key);
            
            // Each check is written as call && resultOfValidation, so the validator always runs
            // and logs its own error even when an earlier check has already failed.
            resultOfValidation = this.validator.NotNullOrEmpty(nameof(Get), "The key argument", key) && resultOfValidation;

            // A cancelled Get completes with null rather than throwing.
            if (!resultOfValidation)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Get));
                return null;
            }

            // bounder
            var boundedKey = this.bounder.MaxStringLength(nameof(Get), "The key argument", key, 64);
            // The key is lower-cased again because truncating it to 64 characters can leave a key
            // that only now matches a reserved one.
            boundedKey = this.ToLowerIfRestrictedKey(boundedKey);

            return await this.logic.Get(boundedKey).ConfigureAwait(false);
        }

        public async Task Set(string key, bool value)
        {
            // validation
            var resultOfValidation = ValidateInitialization(nameof(Set));

            key = this.bounder.DeleteNonPrintCharacters(key);
            // In the Set overloads the key is truncated before the reserved-key lookup, so both
            // the case handling and the validation see the final key.
            key = this.bounder.MaxStringLength(nameof(Set), "The key argument", key, 64);
            key = this.ToLowerIfRestrictedKey(key);

            resultOfValidation = this.validator.NotNullOrEmpty(nameof(Set), "The key argument", key) && resultOfValidation;

            if (!resultOfValidation)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Set));
                return;
            }

            // This runs only after validation has passed, so an exclusion returns with its own
            // info log and without the cancellation error.
            if (!ValidatePeopleEventExcluding(nameof(Set), key))
                return;

            await this.logic.Set(key, value).ConfigureAwait(false);
        }

        public async Task Set(string key, long value)
        {
            // validation
            var resultOfValidation = ValidateInitialization(nameof(Set));

            key = this.bounder.DeleteNonPrintCharacters(key);
            key = this.bounder.MaxStringLength(nameof(Set), "The key argument", key, 64);
            key = this.ToLowerIfRestrictedKey(key);

            resultOfValidation = this.validator.NotNullOrEmpty(nameof(Set), "The key argument", key) && resultOfValidation;
            resultOfValidation = this.validator.InInterval(nameof(Set), "The value argument", value, long.MinValue, long.MaxValue) && resultOfValidation;

            resultOfValidation = ValidateValueTypeIfRestrictedKey(nameof(Set), key, value) && resultOfValidation;

            if (!resultOfValidation)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Set));
                return;
            }

            if (!ValidatePeopleEventExcluding(nameof(Set), key))
                return;

            await this.logic.Set(key, value).ConfigureAwait(false);
        }

        public async Task Set(string key, double value)
        {
            // validation
            var resultOfValidation = ValidateInitialization(nameof(Set));

            key = this.bounder.DeleteNonPrintCharacters(key);
            key = this.bounder.MaxStringLength(nameof(Set), "The key argument", key, 64);
            key = this.ToLowerIfRestrictedKey(key);

            resultOfValidation = this.validator.NotNullOrEmpty(nameof(Set), "The key argument", key) && resultOfValidation;
            resultOfValidation = this.validator.InInterval(nameof(Set), "The value argument", value, double.MinValue, double.MaxValue) && resultOfValidation;

            resultOfValidation = ValidateValueTypeIfRestrictedKey(nameof(Set), key, value) && resultOfValidation;

            if (!resultOfValidation)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Set));
                return;
            }

            if (!ValidatePeopleEventExcluding(nameof(Set), key))
                return;

            await this.logic.Set(key, value).ConfigureAwait(false);
        }

        public async Task Set(string key, string value)
        {
            // validation
            var resultOfValidation = ValidateInitialization(nameof(Set));

            key = this.bounder.DeleteNonPrintCharacters(key);
            key = this.bounder.MaxStringLength(nameof(Set), "The key argument", key, 64);
            key = this.ToLowerIfRestrictedKey(key);

            // The value is cleaned like the key but capped at 255 characters, and it is validated
            // only after cleaning.
            value = this.bounder.DeleteNonPrintCharacters(value);
            value = this.bounder.MaxStringLength(nameof(Set), "The value argument", value, 255);

            resultOfValidation = this.validator.NotNullOrEmpty(nameof(Set), "The key argument", key) && resultOfValidation;
            resultOfValidation = this.validator.NotNullOrEmpty(nameof(Set), "The value argument", value) && resultOfValidation;

            resultOfValidation = ValidateValueTypeIfRestrictedKey(nameof(Set), key, value) && resultOfValidation;

            if (!resultOfValidation)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Set));
                return;
            }

            if (!ValidatePeopleEventExcluding(nameof(Set), key))
                return;

            await this.logic.Set(key, value).ConfigureAwait(false);
        }

        public async Task Unset(params string[] keys)
        {
            // validation
            var resultOfValidation = ValidateInitialization(nameof(Unset));
            // A null array cancels the whole call.
            resultOfValidation = this.validator.NotNull(nameof(Unset), "The keys array argument", keys) && resultOfValidation;

            if (!resultOfValidation)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Unset));
                return;
            }

            // Keys are cleaned one at a time, and any key that fails the key check is dropped with
            // its own log entry. The call is cancelled only if no keys remain, so a two-key array
            // with one failing key still unsets the other.
            var boundedKeys = new List<string>();
            foreach (var keysItem in keys)
            {
                var argumentName = $"The ({keysItem}) key of the keys array";

                var boundedKey = this.bounder.DeleteNonPrintCharacters(keysItem);
                boundedKey = this.bounder.MaxStringLength(nameof(Unset), argumentName, boundedKey, 64);
                boundedKey = this.ToLowerIfRestrictedKey(boundedKey);

                if (this.validator.NotNullOrEmpty(nameof(Unset), argumentName, boundedKey))
                    boundedKeys.Add(boundedKey);
            }

            resultOfValidation = this.validator.NotEmpty(nameof(Unset), "The keys array argument", boundedKeys) && resultOfValidation;

            if (!resultOfValidation)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Unset));
                return;
            }

            // The logic layer receives only the cleaned keys that passed.
            await this.logic.Unset(boundedKeys.ToArray()).ConfigureAwait(false);
        }

        public async Task Increment(string key, long value)
        {
            // validation
            var resultOfValidation = ValidateInitialization(nameof(Increment));

            // Increment only removes non-printing characters before validating. Truncation and
            // lower-casing come after, and reserved keys are refused outright by
            // IsAllowedKeyToIncrement.
            key = this.bounder.DeleteNonPrintCharacters(key);

            resultOfValidation = this.validator.NotNullOrEmpty(nameof(Increment), "The key argument", key) && resultOfValidation;
            resultOfValidation = this.validator.InInterval(nameof(Increment), "The value argument", value, long.MinValue, long.MaxValue) && resultOfValidation;

            resultOfValidation = ValidateValueTypeIfRestrictedKey(nameof(Increment), key, value) && resultOfValidation;
            resultOfValidation = IsAllowedKeyToIncrement(nameof(Increment), key) && resultOfValidation;

            if (!resultOfValidation)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Increment));
                return;
            }

            // bounder
            var boundedKey = this.bounder.MaxStringLength(nameof(Increment), "The key argument", key, 64);
            boundedKey = this.ToLowerIfRestrictedKey(boundedKey);

            if (!ValidatePeopleEventExcluding(nameof(Increment), key))
                return;

            await this.logic.Increment(boundedKey, value).ConfigureAwait(false);
        }

        public async Task Increment(string key, double value)
        {
            // validation
            var resultOfValidation = ValidateInitialization(nameof(Increment));

            key = this.bounder.DeleteNonPrintCharacters(key);

            resultOfValidation = this.validator.NotNullOrEmpty(nameof(Increment), "The key argument", key) && resultOfValidation;
            resultOfValidation = this.validator.InInterval(nameof(Increment), "The value argument", value, double.MinValue, double.MaxValue) && resultOfValidation;

            resultOfValidation = ValidateValueTypeIfRestrictedKey(nameof(Increment), key, value) && resultOfValidation;
            resultOfValidation = IsAllowedKeyToIncrement(nameof(Increment), key) && resultOfValidation;

            if (!resultOfValidation)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(Increment));
                return;
            }

            // bounder
            var boundedKey = this.bounder.MaxStringLength(nameof(Increment), "The key argument", key, 64);
            boundedKey = this.ToLowerIfRestrictedKey(boundedKey);

            if (!ValidatePeopleEventExcluding(nameof(Increment), key))
                return;

            await this.logic.Increment(boundedKey, value).ConfigureAwait(false);
        }

        /// <summary>
        /// ClearUser takes no arguments, so initialization is its only check.
        /// </summary>
        public async Task ClearUser()
        {
            // validation
            var resultOfValidation = ValidateInitialization(nameof(ClearUser));

            if (!resultOfValidation)
            {
                NotifyThatMethodExecutionWasCanceled(nameof(ClearUser));
                return;
            }

            await this.logic.ClearUser().ConfigureAwait(false);
        }

        /// <summary>
        /// A key is lower-cased only when its lower-case form is a reserved key. If "ABC" lowers to
        /// a reserved "abc", the result is "abc"; otherwise "ABC" keeps its case.
        /// </summary>
        private string ToLowerIfRestrictedKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                return key;

            var lowKey = key.ToLower();
            return UserCardKeys.All.Keys.Contains(lowKey) ? lowKey : key;
        }

        /// <summary>
        /// This check logs rather than throws, so callers go on to collect the other validation
        /// errors before cancelling.
        /// </summary>
        private bool ValidateInitialization(string method)
        {
            if (!this.logic.IsInitialized)
            {
                Log.Error(this, ValidationLogs.SdkIsNotInitializedYet(method));
                return false;
            }

            return true;
        }

        /// <summary>
        /// A write is allowed unless the exclude settings block it. Missing settings, or settings
        /// with no people-event entry, allow it. The All flag blocks every write, and an empty
        /// people-event list blocks every key. A non-empty list blocks only the keys it holds as
        /// strings, so a list containing "score" blocks the key "score" but allows "level".
        /// </summary>
        private bool ValidatePeopleEventExcluding(string method, string key)
        {
            Ensure.ArgumentNotNullOrEmpty(method, nameof(method));
            Ensure.ArgumentNotNull(key, nameof(key));

            var exclude = this.logic.GetExcludeEvents();
            if (exclude == null)
                return true;

            if (exclude.All)
            {
                Log.Info(this, ValidationLogs.AllEventsAreExcluded());
                return false;
            }

            if (!exclude.Events.ContainsKey(EventsConstants.PEOPLE_EVENT))
                return true;

            if (exclude.Events[EventsConstants.PEOPLE_EVENT].Count == 0)
            {
                Log.Info(this, ValidationLogs.EventWithCodeIsExcluded(EventsConstants.PEOPLE_EVENT));
                return false;
            }

            if (exclude.Events[EventsConstants.PEOPLE_EVENT].OfType<string>()
                       .Any(x => x == key))
            {
                Log.Info(this, ValidationLogs.EventWithCodeAndKeyIsExcluded(EventsConstants.PEOPLE_EVENT, key));
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Reserved keys, compared in lower case, can never be incremented. An empty key passes
        /// here because the non-empty check reports it separately.
        /// </summary>
        private bool IsAllowedKeyToIncrement(string method, string key)
        {
            if (string.IsNullOrEmpty(key))
                return true;

            if (UserCardKeys.All.ContainsKey(key.ToLower()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The check compares the compile-time type T with the reserved key's declared type, so the
        /// overload the caller chose decides the outcome. Set with a long on a key declared as
        /// string fails and logs the expected type name. Keys that are not reserved accept any
        /// type.
        /// </summary>
        private bool ValidateValueTypeIfRestrictedKey<T>(string method, string key, T value)
        {
            if (string.IsNullOrEmpty(key))
                return true;

            var type = typeof(T);
            var lowKey = key.ToLower();

            if (UserCardKeys.All.ContainsKey(lowKey))
            {
                var info = UserCardKeys.All[lowKey];
                if (type != info.Type)
                {
                    Log.Error(this, ValidationLogs.ValueOfReservedKeyMustBe(key, value, info.TypeName));
                    return false;
                }
            }

            return true;
        }

        private void NotifyThatMethodExecutionWasCanceled(string method)
        {
            Log.Error(this, ValidationLogs.ExecutionOfMethodWasCanceled(method));
        }
    }
}
