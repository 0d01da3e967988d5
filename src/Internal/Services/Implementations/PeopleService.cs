/*
 * Keeps a typed key/value card of parameters for whichever user the state manager reports as
 * active, storing each value as a UserParameterEntry in a repository. Every method asks for the
 * active user and then filters the repository's full entry list by that user's id, so results
 * follow whoever is active at the time of the call. Writers set the entry's Updated flag and raise
 * OnUserCardChange. ContainsUpdates, GetUpdatedParameters and ReleaseUpdated then let a caller
 * read the changed entries and afterwards mark them as seen. A second repository holds one
 * per-user info entry whose ClearMark backs IsNeedToClear. Release drops all dependencies, so it
 * must come last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaVan.Core.External.Modules.UserCard;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;
using System.Threading.Tasks;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal sealed class PeopleService : IPeopleService, IReleasable
    {
        /// <summary>
        /// Keys listed here are left out of GetEntireParameters and GetUpdatedParameters but stay
        /// stored and readable through the getters.
        /// </summary>
        private static string[] RemovedKeys = new string[] { UserCardKeys.CHEATER, UserCardKeys.TESTER };

        public event Func<Task> OnUserCardChange;
        public event Func<Task> OnClearedCard;
        public event Func<Task> OnFilledCustomParams;

        /// <summary>
        /// Only raises OnFilledCustomParams; nothing is read or written. As with every event here,
        /// the returned Task is discarded rather than awaited.
        /// </summary>
        public void SendPeopleCard()
        {
            OnFilledCustomParams?.Invoke();
        }

        /// <summary>
        /// Removes the active user's entries whose keys are not reserved (see GetCustomParams). It
        /// then raises OnUserCardChange followed by OnClearedCard, in that order, even when no
        /// entry was removed.
        /// </summary>
        public void ClearCustomParams()
        {
            var parameters = GetCustomParams();
            foreach (var parameter in parameters)
                userParameterRepository.Remove(parameter);
            OnUserCardChange?.Invoke();
            OnClearedCard?.Invoke();
        }

        /// <summary>
        /// Custom parameters are the active user's entries whose key is not found in
        /// UserCardKeys.All. The query is lazy, so it is re-run against the repository each time it
        /// is enumerated.
        /// </summary>
        private IEnumerable<UserParameterEntry> GetCustomParams()
        {
            var reservedKeys = UserCardKeys.All;
            var activeUser = stateManager.GetActiveUser();
            return userParameterRepository.GetAll().Where(x => x.UserId == activeUser.Id && !reservedKeys.ContainsKey(x.Key));
        }

        /// <summary>
        /// Counts by running the full custom-parameter filter; the result is a long although
        /// Count() yields an int.
        /// </summary>
        public long GetCustomParamsCount()
        {
            return GetCustomParams().Count();
        }

        #region Dependencies

        private IStateManager stateManager;
        private IRepository<UserParametersInfoEntry> userParametersInfoRepository;
        private IRepository<UserParameterEntry> userParameterRepository;

        public PeopleService(IStateManager stateManager, IRepository<UserParametersInfoEntry> userParametersInfoRepository, IRepository<UserParameterEntry> userParameterRepository)
        {
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
            Ensure.ArgumentNotNull(userParametersInfoRepository, nameof(userParametersInfoRepository));
            Ensure.ArgumentNotNull(userParameterRepository, nameof(userParameterRepository));

            this.stateManager = stateManager;
            this.userParametersInfoRepository = userParametersInfoRepository;
            this.userParameterRepository = userParameterRepository;
        }

        /// <summary>
        /// Reading can also write: GetUserParametersInfo adds a fresh info entry for a user who has
        /// none, so the first get creates it with ClearMark at its default.
        /// </summary>
        public bool IsNeedToClear
        {
            get { return GetUserParametersInfo().ClearMark; }
            set
            {
                var entry = GetUserParametersInfo();
                entry.ClearMark = value;
                userParametersInfoRepository.Update(entry);
            }
        }

        /// <summary>
        /// Returns one key per stored entry of the active user. This includes reserved keys and
        /// entries whose values are all null.
        /// </summary>
        public string[] GetKeys()
        {
            var activeUser = stateManager.GetActiveUser();
            return userParameterRepository.GetAll()
                .Where(x => x.UserId == activeUser.Id)
                .Select(x => x.Key)
                .ToArray();
        }

        /// <summary>
        /// True for an entry that exists even when all its values are null, such as one made by
        /// SetNull.
        /// </summary>
        public bool Contains(string key)
        {
            var activeUser = stateManager.GetActiveUser();
            return userParameterRepository.GetAll()
                .Where(x => x.UserId == activeUser.Id)
                .Any(x => x.Key == key);
        }

        /// <summary>
        /// Leaves the key present but valueless and marked Updated. A missing key gets a new empty
        /// entry; an existing one has all four typed values cleared. Unlike SetValue, it always
        /// raises OnUserCardChange, even when the entry was already empty.
        /// </summary>
        public void SetNull(string key)
        {
            var activeUser = stateManager.GetActiveUser();
            var entry = userParameterRepository.GetAll()
                .FirstOrDefault(x => x.UserId == activeUser.Id && x.Key == key);

            if (entry == null)
            {
                entry = new UserParameterEntry { UserId = activeUser.Id, Key = key, Updated = true };
                userParameterRepository.Add(entry);
            }
            else
            {
                entry.Updated = true;
                entry.BoolValue = null;
                entry.LongValue = null;
                entry.DoubleValue = null;
                entry.StringValue = null;
                userParameterRepository.Update(entry);
            }
            OnUserCardChange?.Invoke();
        }

        /// <summary>
        /// Deletes every entry of the active user that holds no value in any of the four slots,
        /// such as the ones SetNull leaves behind. The event is raised even when nothing was
        /// deleted.
        /// </summary>
        public void RemoveNulls()
        {
            var activeUser = stateManager.GetActiveUser();
            // ToArray takes a snapshot first, so removing from the repository inside the loop does
            // not alter the sequence being walked.
            var values = userParameterRepository.GetAll().Where(x => x.UserId == activeUser.Id
                                                                             && x.BoolValue == null
                                                                             && x.LongValue == null
                                                                             && x.DoubleValue == null
                                                                             && x.StringValue == null).ToArray();
            foreach (var value in values)
                userParameterRepository.Remove(value);

            OnUserCardChange?.Invoke();
        }

        /// <summary>
        /// Returns false and raises no event when the key is absent. A removal does not touch any
        /// Updated flag, so deleted keys never show up in GetUpdatedParameters.
        /// </summary>
        public bool Remove(string key)
        {
            var activeUser = stateManager.GetActiveUser();
            var entry = userParameterRepository.GetAll()
                .FirstOrDefault(x => x.UserId == activeUser.Id && x.Key == key);

            if (entry != null)
            {
                userParameterRepository.Remove(entry);
                OnUserCardChange?.Invoke();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes all of the active user's entries, reserved keys included, unlike
        /// ClearCustomParams.
        /// </summary>
        public void Clear()
        {
            var activeUser = stateManager.GetActiveUser();
            var values = userParameterRepository.GetAll().Where(x => x.UserId == activeUser.Id).ToArray();
            foreach (var value in values)
                userParameterRepository.Remove(value);

            OnUserCardChange?.Invoke();
        }

        /// <summary>
        /// Returns true only when something was stored. A new key is added with just BoolValue set.
        /// An existing key is rewritten with the other three slots nulled, so an entry holds at
        /// most one typed value. If the same bool is already stored, it returns false with no
        /// write, no Updated flag and no event.
        /// </summary>
        public bool SetValue(string key, bool value)
        {
            var activeUser = stateManager.GetActiveUser();
            var entry = userParameterRepository.GetAll()
                .FirstOrDefault(x => x.UserId == activeUser.Id && x.Key == key);

            if (entry == null)
            {
                entry = new UserParameterEntry { UserId = activeUser.Id, Key = key, Updated = true, BoolValue = value };
                userParameterRepository.Add(entry);
            }
            else
            {
                // Only the bool slot is compared: an entry holding long 1 and then set to true
                // still counts as a change and is converted to a bool entry.
                if (entry.BoolValue.HasValue && entry.BoolValue.Value == value)
                    return false;

                entry.Updated = true;
                entry.BoolValue = value;
                entry.LongValue = null;
                entry.DoubleValue = null;
                entry.StringValue = null;
                userParameterRepository.Update(entry);
            }
            OnUserCardChange?.Invoke();
            return true;
        }

        /// <summary>
        /// Same add-or-overwrite rule as the bool overload: e.g. storing 5 over an existing 5
        /// returns false, while storing 5 over "5" (a string) clears the string and returns true.
        /// </summary>
        public bool SetValue(string key, long value)
        {
            var activeUser = stateManager.GetActiveUser();
            var entry = userParameterRepository.GetAll()
                .FirstOrDefault(x => x.UserId == activeUser.Id && x.Key == key);

            if (entry == null)
            {
                entry = new UserParameterEntry { UserId = activeUser.Id, Key = key, Updated = true, LongValue = value };
                userParameterRepository.Add(entry);
            }
            else
            {
                if (entry.LongValue.HasValue && entry.LongValue.Value == value)
                    return false;

                entry.Updated = true;
                entry.BoolValue = null;
                entry.LongValue = value;
                entry.DoubleValue = null;
                entry.StringValue = null;
                userParameterRepository.Update(entry);
            }
            OnUserCardChange?.Invoke();
            return true;
        }

        public bool SetValue(string key, double value)
        {
            var activeUser = stateManager.GetActiveUser();
            var entry = userParameterRepository.GetAll()
                .FirstOrDefault(x => x.UserId == activeUser.Id && x.Key == key);

            if (entry == null)
            {
                entry = new UserParameterEntry { UserId = activeUser.Id, Key = key, Updated = true, DoubleValue = value };
                userParameterRepository.Add(entry);
            }
            else
            {
                // No positive double is smaller than double.Epsilon, so this test passes only for
                // an exactly equal value. A stored NaN never compares equal, so setting NaN again
                // always rewrites and returns true.
                if (entry.DoubleValue.HasValue && Math.Abs(entry.DoubleValue.Value - value) < double.Epsilon)
                    return false;

                entry.Updated = true;
                entry.BoolValue = null;
                entry.LongValue = null;
                entry.DoubleValue = value;
                entry.StringValue = null;
                userParameterRepository.Update(entry);
            }
            OnUserCardChange?.Invoke();
            return true;
        }

        /// <summary>
        /// A null value on a new key adds an entry with no values, the same result as SetNull but
        /// returning true.
        /// </summary>
        public bool SetValue(string key, string value)
        {
            var activeUser = stateManager.GetActiveUser();
            var entry = userParameterRepository.GetAll()
                .FirstOrDefault(x => x.UserId == activeUser.Id && x.Key == key);

            if (entry == null)
            {
                entry = new UserParameterEntry { UserId = activeUser.Id, Key = key, Updated = true, StringValue = value };
                userParameterRepository.Add(entry);
            }
            else
            {
                // String equality here is ordinal and null-aware, so two nulls count as equal and
                // return false.
                if (entry.StringValue == value)
                    return false;

                entry.Updated = true;
                entry.BoolValue = null;
                entry.LongValue = null;
                entry.DoubleValue = null;
                entry.StringValue = value;
                userParameterRepository.Update(entry);
            }
            OnUserCardChange?.Invoke();
            return true;
        }

        /// <summary>
        /// Succeeds only when the bool slot is filled. A key that holds a long or string fails and
        /// sets result to false, so the return value, not result, tells absence apart.
        /// </summary>
        public bool TryGetBool(string key, out bool result)
        {
            var activeUser = stateManager.GetActiveUser();
            var entry = userParameterRepository.GetAll().FirstOrDefault(x => x.UserId == activeUser.Id && x.Key == key);
            if (entry != null && entry.BoolValue.HasValue)
            {
                result = entry.BoolValue.Value;
                return true;
            }
            result = false;
            return false;
        }

        /// <summary>
        /// Values stored with another overload are not converted: a key set to 3.0 as a double
        /// fails here and yields 0.
        /// </summary>
        public bool TryGetLong(string key, out long result)
        {
            var activeUser = stateManager.GetActiveUser();
            var entry = userParameterRepository.GetAll().FirstOrDefault(x => x.UserId == activeUser.Id && x.Key == key);
            if (entry != null && entry.LongValue.HasValue)
            {
                result = entry.LongValue.Value;
                return true;
            }
            result = 0;
            return false;
        }

        public bool TryGetDouble(string key, out double result)
        {
            var activeUser = stateManager.GetActiveUser();
            var entry = userParameterRepository.GetAll().FirstOrDefault(x => x.UserId == activeUser.Id && x.Key == key);
            if (entry != null && entry.DoubleValue.HasValue)
            {
                result = entry.DoubleValue.Value;
                return true;
            }
            result = 0;
            return false;
        }

        /// <summary>
        /// An empty string is a stored value and succeeds; only a null StringValue or a missing
        /// entry fails.
        /// </summary>
        public bool TryGetString(string key, out string result)
        {
            var activeUser = stateManager.GetActiveUser();
            var entry = userParameterRepository.GetAll().FirstOrDefault(x => x.UserId == activeUser.Id && x.Key == key);
            if (entry?.StringValue != null)
            {
                result = entry.StringValue;
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Checks the slots in the fixed order bool, long, double, string and returns the first
        /// non-null one boxed. An entry that exists but holds nothing (from SetNull) fails like a
        /// missing key.
        /// </summary>
        public bool TryGetAny(string key, out object result)
        {
            var activeUser = stateManager.GetActiveUser();
            var entry = userParameterRepository.GetAll().FirstOrDefault(x => x.UserId == activeUser.Id && x.Key == key);
            if (entry != null)
            {
                if (entry.BoolValue != null)
                {
                    result = entry.BoolValue;
                    return true;
                }
                if (entry.LongValue != null)
                {
                    result = entry.LongValue;
                    return true;
                }
                if (entry.DoubleValue != null)
                {
                    result = entry.DoubleValue;
                    return true;
                }
                if (entry.StringValue != null)
                {
                    result = entry.StringValue;
                    return true;
                }
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Throws a plain Exception both for a missing key and for a key whose entry holds no
        /// value.
        /// </summary>
        public object GetAny(string key)
        {
            object result;
            if (TryGetAny(key, out result))
                return result;
            throw new Exception("Key not found!");
        }

        /// <summary>
        /// True if any of the active user's entries has been written by a SetValue or SetNull since
        /// the last ReleaseUpdated.
        /// </summary>
        public bool ContainsUpdates()
        {
            var activeUser = stateManager.GetActiveUser();
            return userParameterRepository.GetAll().Any(x => x.UserId == activeUser.Id && x.Updated);
        }

        /// <summary>
        /// Meant to follow a read of GetUpdatedParameters. Clearing the flags first would leave
        /// that call empty. ToArray snapshots the matches before each one is updated.
        /// </summary>
        public void ReleaseUpdated()
        {
            var activeUser = stateManager.GetActiveUser();
            foreach (var entry in userParameterRepository.GetAll().Where(x => x.UserId == activeUser.Id && x.Updated).ToArray())
            {
                entry.Updated = false;
                userParameterRepository.Update(entry);
            }
        }

        /// <summary>
        /// Returns every non-removed key of the active user. Entries with no value map to null, so
        /// the key still appears.
        /// </summary>
        public IReadOnlyDictionary<string, object> GetEntireParameters()
        {
            var activeUser = stateManager.GetActiveUser();
            var parameters = userParameterRepository.GetAll().Where(x => x.UserId == activeUser.Id && !RemovedKeys.Contains(x.Key)).ToList();
            return ToDictionary(parameters);
        }

        public IReadOnlyDictionary<string, object> GetUpdatedParameters()
        {
            var activeUser = stateManager.GetActiveUser();
            var parameters = userParameterRepository.GetAll().Where(x => x.UserId == activeUser.Id && x.Updated && !RemovedKeys.Contains(x.Key)).ToList();
            return ToDictionary(parameters);
        }

        /// <summary>
        /// Key lookups are case- and culture-exact under the default comparer. Each slot that is
        /// filled overwrites the previous one, so string would win over double, long and bool.
        /// Since the setters keep one slot at most, normally only one applies. Writing by index
        /// means a repeated key keeps its last entry instead of throwing.
        /// </summary>
        private IReadOnlyDictionary<string, object> ToDictionary(IReadOnlyList<UserParameterEntry> parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));
            var result = new Dictionary<string, object>();
            foreach (var parameter in parameters)
            {
                object value = null;
                if (parameter.BoolValue != null) value = parameter.BoolValue;
                if (parameter.LongValue != null) value = parameter.LongValue;
                if (parameter.DoubleValue != null) value = parameter.DoubleValue;
                if (parameter.StringValue != null) value = parameter.StringValue;
                result[parameter.Key] = value;
            }
            return result;
        }

        /// <summary>
        /// Looks up the single info entry for the active user and creates and stores one on first
        /// use. Getter and setter of IsNeedToClear therefore always act on a stored entry.
        /// </summary>
        private UserParametersInfoEntry GetUserParametersInfo()
        {
            var activeUser = stateManager.GetActiveUser();
            var info = userParametersInfoRepository.GetAll().FirstOrDefault(x => x.UserId == activeUser.Id);
            if (info == null)
            {
                info = new UserParametersInfoEntry { UserId = activeUser.Id };
                userParametersInfoRepository.Add(info);
            }
            return info;
        }

        /// <summary>
        /// After this, every public member dereferences a null field and throws
        /// NullReferenceException, so no calls should follow.
        /// </summary>
        public void Release()
        {
            stateManager = null;
            userParametersInfoRepository = null;
            userParameterRepository = null;
        }

        #endregion
    }
}
