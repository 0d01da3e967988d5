/*
 * Picks the A/B experiments that apply to the active user by testing each experiment's conditions
 * against audience data and incoming event JSON. Experiments come from the repository, filtered by
 * the active project and by the user's runnable experiment states, minus the IDs this instance has
 * marked as processed. UpdateActiveAudienceState stores the audience snapshot and rebuilds the
 * per-experiment event-code masks, so it must run before local conditions can match any event.
 * SearchSuitableExperiments then fetches a value for each unchecked condition, converts the rule
 * value to that value's type and compares the two. Backend conditions that pass are flagged as
 * checked and are skipped until RemoveAudienceCheckMarks clears the flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using LansaVan.Core.Internal.Backends.Json.Identification;
using LansaVan.Core.Internal.Domain.Constants.ABTests;
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using LansaVan.Core.Internal.Domain.Entities.Events;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;
using LansaVan.Core.Internal.Tools;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Services.ABTests
{
    internal class SuitableExperimentsService : ISuitableExperimentsService
    {
        private readonly IStateManager stateManager;
        private readonly IABTestsManager abTestsManager;

        private readonly IRepository<ABTestsExperimentEntity> abTestsExperimentRepository;
        private readonly IRepository<ABTestsExperimentStateEntity> abTestsExperimentStateRepository;

        /// <summary>
        /// Lists the distinct event codes named by each experiment's conditions. It is rebuilt from
        /// scratch on every UpdateActiveAudienceState and is empty before that, so local conditions
        /// find no value until the first audience update.
        /// </summary>
        private List<ABTestsExperimentMaskEntity> experimentsMasks = new List<ABTestsExperimentMaskEntity>();

        /// <summary>
        /// IDs in this list are dropped from every experiment lookup in this instance until
        /// ClearTemporaryProcessedExperiments replaces the list.
        /// </summary>
        private List<long> temporaryProcessedExperimentIds = new List<long>();

        public SuitableExperimentsService(IStateManager stateManager, IABTestsManager abTestsManager, 
            IRepository<ABTestsExperimentEntity> abTestsExperimentRepository, 
            IRepository<ABTestsExperimentStateEntity> abTestsExperimentStateRepository)
        {
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(abTestsManager, "abTestsManager");
            Ensure.ArgumentNotNull(abTestsExperimentRepository, "abTestsExperimentRepository");
            Ensure.ArgumentNotNull(abTestsExperimentStateRepository, "abTestsExperimentStateRepository");
            
            this.stateManager = stateManager;
            this.abTestsManager = abTestsManager;
            this.abTestsExperimentRepository = abTestsExperimentRepository;
            this.abTestsExperimentStateRepository = abTestsExperimentStateRepository;
        }

        /// <summary>
        /// Created on first use by UpdateActiveAudienceState. While it is null, backend conditions
        /// find no value, so their experiments are rejected.
        /// </summary>
        public ABTestsAudienceStateEntity AudienceState { get; set; }
        
        public void AddSuitableExperiments(long[] suitableExperimentIds)
        {
            // ToList copies the array, so later changes to the caller's array don't reach the
            // manager. A null array throws.
            abTestsManager.SuitableExperiments = suitableExperimentIds.ToList();
        }

        public void ResetAudienceState()
        {
            AudienceState = null;
        }

        public void ClearTemporaryProcessedExperiments()
        {
            temporaryProcessedExperimentIds = new List<long>();
        }
        
        public long[] GetSuitableExperiments()
        {
            return abTestsManager.SuitableExperiments.ToArray();
        }

        public void MarkAsProcessed(params long[] experimentIds)
        {
            // A null or empty call does nothing. Otherwise the IDs also leave GetAllExperiments,
            // so neither the search nor the mask rebuild sees them again until the list is
            // cleared.
            if (experimentIds != null && experimentIds.Length != 0)
            {
                temporaryProcessedExperimentIds.AddRange(experimentIds);
                abTestsManager.SuitableExperiments.RemoveAll(x => experimentIds.Contains(x));
            }
        }

        public void UpdateActiveAudienceState(AudienceLocalData localData, PeopleEventEntity peopleData, UserDataJson backendUserData)
        {
            if (AudienceState == null)
            {
                AudienceState = new ABTestsAudienceStateEntity();
            }

            AudienceState.SetAudienceLocalData(localData);
            AudienceState.SetPeopleEventData(peopleData);
            AudienceState.SetBackendUserData(backendUserData);
            AudienceState.UpdateLifetime();
            
            // Masks are rebuilt from the experiments that pass the project and user filter at this
            // moment, so experiments added later get no mask until the next audience update.
            UpdateExperimentsMasks();
        }

        public void RemoveAudienceCheckMarks()
        {
            // Only backend flags are reset, because local conditions are never flagged. The
            // experiments pass through the same project and user filter, so excluded experiments
            // keep their flags.
            foreach (var experiment in GetAllExperiments())
            {
                ResetCheckCondition(experiment, ABTestsConditionTypes.Backend);
            }
        }
        
        public long[] SearchSuitableExperiments(EventEntry eventEntry)
        {
            var experiments = GetAllExperiments();
            var experimentIds = new List<long>();

            foreach (var experiment in experiments)
            {
                // Experiments in testing mode are taken without evaluating any condition.
                if (experiment.IsTesting)
                {
                    experimentIds.Add(experiment.ExperimentId);
                    continue;
                }

                if (eventEntry == null)
                {
                    // With no event, both the event code and the JSON are null, so only backend
                    // conditions can yield a value. An experiment with any unchecked local
                    // condition is therefore rejected.
                    var experimentId = CheckCurrentExperiment(null, experiment);
                    if (experimentId != null)
                    {
                        experimentIds.Add(experimentId.Value);   
                    }
                    continue;
                }
                
                var currentExperimentId = CheckCurrentExperiment(eventEntry, experiment);
                if (currentExperimentId != null)
                {
                    experimentIds.Add(currentExperimentId.Value);   
                }
            }

            return experimentIds.ToArray();
        }

        private List<ABTestsExperimentEntity> GetAllExperiments()
        {
            var projectEntry = stateManager.GetActiveProject();
            // The state list is read first, so experiments without a runnable state for the active
            // user, or already marked processed, never reach the project filter's result.
            var actualExperimentIds = GetExperimentStateIdsForActiveUser();

            return abTestsExperimentRepository.GetAll()
                .Where(x => x.ProjectId == projectEntry.Id && actualExperimentIds.Contains(x.ExperimentId))
                .ToList();
        }

        private List<long> GetExperimentStateIdsForActiveUser()
        {
            var currentUser = stateManager.GetActiveUser();
            // Keeps only states of the active user whose RunAbility is set and whose experiment
            // wasn't marked processed in this instance.
            return abTestsExperimentStateRepository.GetAll()
                .Where(x => x.UserId == currentUser.Id && x.RunAbility && !temporaryProcessedExperimentIds.Contains(x.ExperimentId))
                .Select(x => x.ExperimentId).ToList();
        }

        private void UpdateExperimentsMasks()
        {
            var experiments = GetAllExperiments();
            experimentsMasks = new List<ABTestsExperimentMaskEntity>();
            foreach (var experiment in experiments)
            {
                // Codes come from every condition, backend ones included. For example, conditions
                // with codes A, B and A give the mask [A, B]. An experiment with no conditions
                // gets no mask and needs none, because CheckCurrentExperiment accepts it outright.
                var eventCodes = experiment.Conditions.Select(x => x.EventCode).Distinct().ToList();
                if (eventCodes.Count != 0)
                {
                    var experimentMask = new ABTestsExperimentMaskEntity
                    {
                        ExperimentId = experiment.ExperimentId,
                        EventKeysMask = eventCodes
                    };
                    experimentsMasks.Add(experimentMask);
                }
            }
        }
        
        /// <summary>
        /// Every unchecked condition must yield a value and pass its comparison; the first
        /// condition that finds no value or fails rejects the whole experiment. Already-checked
        /// conditions count as passed, so an experiment whose conditions are all checked, or which
        /// has none, returns its ID.
        /// </summary>
        private long? CheckCurrentExperiment(EventEntry eventEntry, ABTestsExperimentEntity experiment)
        {
            var eventCode = eventEntry?.Code;
            var eventJson = eventEntry?.Json;

            foreach (var condition in experiment.Conditions)
            {
                if (!condition.IsChecked)
                {
                    var compareValue = SearchCompareValue(condition, experiment, eventJson, eventCode);
                    if (compareValue == null)
                    {
                        return null;
                    }
            
                    if (CompareValues(condition.SearchPath, compareValue, condition.Comparison))
                    {
                        if (condition.ConditionsType == ABTestsConditionTypes.Backend)
                        {
                            // The flag is set on the condition object before later conditions run,
                            // so it stays set even if a later condition rejects the experiment.
                            // Local conditions are never flagged and are tested again on every
                            // event.
                            condition.IsChecked = true;
                        }
                    }
                    else
                    {
                        return null;
                    }   
                }
            }
            return experiment.ExperimentId;
        }

        private object SearchCompareValue(ABTestsExperimentConditionEntity condition, ABTestsExperimentEntity experiment, JObject eventJson, string eventCode)
        {
            // Backend values come only from the stored audience state and ignore the event
            // entirely.
            if (condition.ConditionsType == ABTestsConditionTypes.Backend)
            {
                return SearchAudienceValue(condition);
            }
            
            // A local condition reads the event only when the event's code is in the experiment's
            // mask, so an event whose code no condition names gives null and rejects the
            // experiment.
            if (condition.ConditionsType == ABTestsConditionTypes.Local && !string.IsNullOrEmpty(eventCode) && eventJson != null)
            {
                // Masks are built only in UpdateExperimentsMasks. An experiment without one yet
                // finds no value here, so its local condition fails.
                var mask = experimentsMasks.Where(x => x.ExperimentId == experiment.ExperimentId)
                                           .FirstOrDefault();

                if (mask?.EventKeysMask != null && mask.EventKeysMask.Contains(eventCode))
                {
                    return SearchFieldValue(eventJson, condition.SearchPath);
                }
            }
             
            return null;
        }

        private object SearchAudienceValue(ABTestsExperimentConditionEntity condition)
        {
            // For example, if the audience JSON has a section "a" and the condition's event code
            // is "a" with path [b], the value is read at a.b inside that section. A section that
            // exists but isn't an object gives null, with no fallback.
            if (condition.IsChecked || AudienceState == null)
            {
                return null;
            }

            var jsonObject = AudienceState.ToJsonObject();
            if (jsonObject == null)
            {
                return null;
            }
                    
            if (jsonObject.ContainsKey(condition.EventCode))
            {
                var valueJson = jsonObject[condition.EventCode] as JObject;
                if (valueJson != null)
                {
                    return SearchFieldValue(valueJson, condition.SearchPath);                    
                }
            }
            else
            {
                // Without a section named by the event code, only the first path segment is used,
                // as a top-level key read as a primitive; any further segments are ignored.
                var key = condition.SearchPath.FirstOrDefault();
                if (key != null && jsonObject.ContainsKey(key) && jsonObject.TryGetBoxedPrimitiveValue(key, out var value))
                {
                    return value;
                }
            }

            return null;
        }

        private object SearchFieldValue(JObject jsonObject, string[] path)
        {
            // Path [a, b] becomes "a.b", so SelectToken reads the token at a, then b. A segment
            // that itself holds a dot adds another level.
            var jsonPath = string.Join(".", path);
            var token = jsonObject.SelectToken(jsonPath);
            if (token == null)
            {
                return null;
            }

            // A token that isn't a boxed primitive gives null, which rejects the condition.
            if (token.TryGetBoxedPrimitiveValue(out var value))
            {
                return value;
            }
                     
            return null;
        }
        
        private bool CompareValues(string[] searchPath, object value, ABTestsComparisonEntity comparison)
        {
            // A rule key that doesn't parse fails the condition instead of throwing.
            if (!ABTestsExperimentConditionsKeysExtension.TryParse(comparison.Key, out ABTestsExperimentConditionsKeys key))
            {
                return false;
            }
            
            // A version path is compared with VersionComparer only when both sides are strings and
            // the comparer succeeds. Otherwise only KeyIn and KeyNotIn can pass, and every other
            // key gives false.
            if (searchPath.Contains("firstVersion"))
            {
                if (value is string leftString)
                {
                    // The actual value goes first and the rule value second, as in Compare, so a
                    // negative result means the actual version is older than the rule's.
                    if (comparison.Value is string rightString && VersionComparer.Compare(leftString, rightString, out var versionResult))
                    {
                        return CheckComparisonResult(key, versionResult);
                    }
                }
                
                switch (key)
                {
                    case ABTestsExperimentConditionsKeys.KeyIn:
                        return IsArrayContainsValue(comparison.Value, value);
                    
                    case ABTestsExperimentConditionsKeys.KeyNotIn:
                        return !IsArrayContainsValue(comparison.Value, value);
                    
                    default:
                        return false;
                }
            }
            
            return Compare(key, value, comparison.Value);
        }

        /// <summary>
        /// Turns the sign of a comparison result into the relation the key names. Keys with no
        /// ordering meaning, such as KeyIn or KeyBoolean, give false.
        /// </summary>
        private bool CheckComparisonResult(ABTestsExperimentConditionsKeys key, int result)
        {
            switch (key)
            {
                case ABTestsExperimentConditionsKeys.KeyLess:
                    return result < 0;
                    
                case ABTestsExperimentConditionsKeys.KeyMore:
                    return result > 0;

                case ABTestsExperimentConditionsKeys.KeyEquals:
                    return result == 0; 
                        
                case ABTestsExperimentConditionsKeys.KeyNotEquals:
                    return result != 0; 
                        
                case ABTestsExperimentConditionsKeys.KeyMoreOrEquals:
                    return result >= 0; 
                        
                case ABTestsExperimentConditionsKeys.KeyLessOrEquals:
                    return result <= 0; 

                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Unlike CheckComparisonResult, a key missing from this switch throws
        /// ArgumentOutOfRangeException, and SearchSuitableExperiments doesn't catch it.
        /// </summary>
        private bool Compare(ABTestsExperimentConditionsKeys key, object value, object compareValue)
        {
            switch (key)
            {
                case ABTestsExperimentConditionsKeys.KeyIn:
                    return IsArrayContainsValue(compareValue, value);

                case ABTestsExperimentConditionsKeys.KeyNotIn:
                    return !IsArrayContainsValue(compareValue, value);
                        
                case ABTestsExperimentConditionsKeys.KeyLess:
                    return Compare(value, compareValue) < 0; 
                        
                case ABTestsExperimentConditionsKeys.KeyMore:
                    return Compare(value, compareValue) > 0; 
                        
                case ABTestsExperimentConditionsKeys.KeyEquals:
                    return Compare(value, compareValue) == 0; 
                        
                case ABTestsExperimentConditionsKeys.KeyNotEquals:
                    return Compare(value, compareValue) != 0; 
                        
                case ABTestsExperimentConditionsKeys.KeyMoreOrEquals:
                    return Compare(value, compareValue) >= 0; 
                        
                case ABTestsExperimentConditionsKeys.KeyLessOrEquals:
                    return Compare(value, compareValue) <= 0; 
                
                case ABTestsExperimentConditionsKeys.KeyBoolean:
                    // Boolean rules use plain equality after conversion. For example, an actual
                    // true against the rule "true" converts "true" to bool true and matches.
                    return Compare(value, compareValue) == 0;
                        
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private int Compare(object leftValue, object rightValue)
        {
            // The rule value is converted to the actual value's type. For example, an actual long
            // 5 against the rule "7" becomes 5L against 7L, giving a negative result. An actual
            // value that isn't IComparable yields 0, which equality keys read as a match. If
            // conversion fails, the right side is null, and the built-in CompareTo of numbers and
            // strings is positive against null.
            var converted = TryConvertValueToTargetType(leftValue, rightValue);
            var comparableLeft = leftValue as IComparable;
            var comparableRight = converted as IComparable;
            if (comparableLeft == null)
            {
                return 0;   
            }
            return comparableLeft.CompareTo(comparableRight);
        }
        
        private bool IsArrayContainsValue(object array, object value)
        {
            // A rule value that isn't enumerable never matches. A string rule value is enumerable
            // too, so its characters are the items checked.
            if (!(array is System.Collections.IEnumerable enumerable))
            {
                return false;
            }

            foreach (var item in enumerable)
            {
                // Each item is converted to the actual value's type before Equals. For example,
                // the rule ["1", "2"] matches an actual long 2, and items that can't be converted
                // are skipped.
                var converted = TryConvertValueToTargetType(value, item);
                if (converted != null && value.Equals(converted))
                {
                    return true;
                }
            }
            
            return false;
        }

        private object TryConvertValueToTargetType(object target, object value)
        {
            // Converts the second argument to the runtime type of the first. Both must be
            // IConvertible, so null, JObject or array inputs give null.
            if (target == null || value == null || !(target is IConvertible) || !(value is IConvertible))
            {
                return null;
            }

            try
            {
                return Convert.ChangeType(value, target.GetType());   
            }
            catch
            {
                // A format or overflow failure in ChangeType gives null instead of an exception.
                // For example, "abc" can't become a long.
                return null;
            }
        }
        
        private void ResetCheckCondition(ABTestsExperimentEntity experiment, ABTestsConditionTypes conditionsType)
        {
            foreach (var condition in experiment.Conditions)
            {
                if (condition.ConditionsType == conditionsType)
                {
                    condition.IsChecked = false;
                }
            }
        }

    }
}
