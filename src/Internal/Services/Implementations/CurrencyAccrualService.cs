/*
 * Keeps per-user tallies of currency amounts, keyed by accrual type (bought or earned), source and
 * name, and reports them grouped by source. Every change, whether adding an amount or clearing a
 * user's tallies, also stamps that user's info entry with the user's session id and a millisecond
 * timestamp, so each reported snapshot carries when it was last changed. Public methods act either
 * on the active user from the state manager or on every other stored user, while the private
 * helpers take the user entry explicitly. Reading the info entry creates and stores a zeroed one
 * when the user has none, so reads can write.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LansaVan.Core.Internal;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Parameters;
using LansaVan.Core.Internal.Domain.Entries.Analytics;
using LansaVan.Core.Internal.Storages.Entries;
using LansaVan.Core.Internal.Domain.Entities;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Modules.Analytics;

#pragma warning disable 1591

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal class CurrencyAccrualService : ICurrencyAccrualService, IReleasable
    {
        private IStateManager stateManager;
        private IRepository<UserEntry> userRepository;
        private IRepository<CurrencyAccrualInfoEntry> currencyAccrualInfoRepository;
        private IRepository<CurrencyAccrualEntry> currencyAccrualRepository;

        public CurrencyAccrualService(IStateManager stateManager, IRepository<UserEntry> userRepository, IRepository<CurrencyAccrualInfoEntry> currencyAccrualInfoRepository, IRepository<CurrencyAccrualEntry> currencyAccrualRepository)
        {
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
            Ensure.ArgumentNotNull(userRepository, nameof(userRepository));
            Ensure.ArgumentNotNull(currencyAccrualInfoRepository, nameof(currencyAccrualInfoRepository));
            Ensure.ArgumentNotNull(currencyAccrualRepository, nameof(currencyAccrualRepository));

            this.stateManager = stateManager;
            this.userRepository = userRepository;
            this.currencyAccrualInfoRepository = currencyAccrualInfoRepository;
            this.currencyAccrualRepository = currencyAccrualRepository;
        }

        /// <summary>
        /// Drops the state manager and repository references; any later call on this instance fails
        /// on a null field.
        /// </summary>
        public void Release()
        {
            stateManager = null;
            userRepository = null;
            currencyAccrualInfoRepository = null;
            currencyAccrualRepository = null;
        }

        /// <summary>
        /// Builds the active user's snapshot. numberOfCurrencies caps how many sources appear in
        /// each of the bought and earned maps, not how many names appear within a source. A user
        /// with no info entry yet gets one stored here, and the snapshot then reports session id 0
        /// and timestamp 0.
        /// </summary>
        public CurrencyAccrualsEntity GetCurrencyAccruals(long numberOfCurrencies)
        {
            var userEntry = stateManager.GetActiveUser();
            var currenciesAccrualInfo = GetCurrencyAccrualsInfo(userEntry);
            var resourcesBought = GetResources(userEntry, EAccrualType.Bought, numberOfCurrencies);
            var resourcesEarned = GetResources(userEntry, EAccrualType.Earned, numberOfCurrencies);
            return new CurrencyAccrualsEntity(userEntry.Id, currenciesAccrualInfo.UpdateSessionId, currenciesAccrualInfo.UpdateTimestamp, resourcesBought, resourcesEarned);
        }

        public void AddCurrencyAccrual(EAccrualType type, string source, string name, int amount)
        {
            var userEntry = stateManager.GetActiveUser();

            // Looking for a match before adding keeps one tally per user, type, source and name
            // for entries that come through this method, so names stay distinct within a source
            // when GetResources builds its inner dictionaries.
            var currencyAccrual = currencyAccrualRepository.GetAll().FirstOrDefault((x) => x.UserId == userEntry.Id &&
                                                                                            x.Type == type &&
                                                                                            x.Source == source &&
                                                                                            x.Name == name);
            // A new tally stores the amount as given, with no range check; clamping only applies
            // when adding to an existing tally.
            if (currencyAccrual == null)
            {
                currencyAccrual = new CurrencyAccrualEntry
                {
                    UserId = userEntry.Id,
                    Type = type,
                    Source = source,
                    Name = name,
                    Amount = amount
                };

                currencyAccrualRepository.Add(currencyAccrual);
                
                Log.Debug(this, DebugLogs.InsertCurrencyAccrualsResource(userEntry.Id, type, name, amount, source));
            }
            else
            {
                // The sum is kept between 1 and Int32.MaxValue, and an error is logged whenever it
                // is clamped. Example: stored 5 plus -10 gives -5, so 1 is stored and logged;
                // stored 5 plus 3 stores 8 with only the debug log.
                var totalAmount = currencyAccrual.Amount + amount;
                if (totalAmount < 1)
                {
                    currencyAccrual.Amount = 1;
                    currencyAccrualRepository.Update(currencyAccrual);
                    Log.Error(this, ErrorLogs.CurrencyAccrualsResourceIsOverflowed(name));
                }
                else if (totalAmount > Int32.MaxValue)
                {
                    currencyAccrual.Amount = Int32.MaxValue;
                    currencyAccrualRepository.Update(currencyAccrual);
                    Log.Error(this, ErrorLogs.CurrencyAccrualsResourceIsOverflowed(name));
                }
                else
                {
                    currencyAccrual.Amount = totalAmount;
                    currencyAccrualRepository.Update(currencyAccrual);
                }

                Log.Debug(this, DebugLogs.UpdateCurrencyAccrualsResource(userEntry.Id, type, currencyAccrual.Name, currencyAccrual.Amount, currencyAccrual.Source));
            }

            // Stamps the info entry on every call, including when the amount was clamped.
            UpdateCurrencyAccrualsInfo(userEntry);
        }

        public void ClearCurrencyAccruals()
        {
            var userEntry = stateManager.GetActiveUser();
            ClearCurrencyAccrualsOfUser(userEntry);
        }

        /// <summary>
        /// Builds one snapshot per stored user other than the active one, in repository order; any
        /// of those users without an info entry gets a zeroed one stored as a side effect.
        /// </summary>
        public CurrencyAccrualsEntity[] GetCurrencyAccrualsOfInactiveUsers(long numberOfCurrencies)
        {
            var activeUser = stateManager.GetActiveUser();
            var currencyAccrual = new List<CurrencyAccrualsEntity>();
            foreach (var userEntry in userRepository.GetAll().Where(x => x.Id != activeUser.Id).ToArray())
            {
                var currenciesAccrualInfo = GetCurrencyAccrualsInfo(userEntry);        
                var resourcesBought = GetResources(userEntry, EAccrualType.Bought, numberOfCurrencies);
                var resourcesEarned = GetResources(userEntry, EAccrualType.Earned, numberOfCurrencies);
                currencyAccrual.Add(new CurrencyAccrualsEntity(userEntry.Id, currenciesAccrualInfo.UpdateSessionId, currenciesAccrualInfo.UpdateTimestamp, resourcesBought, resourcesEarned));
            }
            return currencyAccrual.ToArray();
        }

        /// <summary>
        /// Each inactive user's info entry is stamped with that user's own session id, not the
        /// active user's.
        /// </summary>
        public void ClearCurrencyAccrualsOfInactiveUsers()
        {
            var activeUser = stateManager.GetActiveUser();
            foreach (var userEntry in userRepository.GetAll().Where(x => x.Id != activeUser.Id).ToArray())
            {
                ClearCurrencyAccrualsOfUser(userEntry);
            }
        }

        /// <summary>
        /// Returns the first info entry for the user, or creates and stores one with session id and
        /// timestamp 0, so a timestamp of 0 marks a user whose entry was never stamped.
        /// </summary>
        private CurrencyAccrualInfoEntry GetCurrencyAccrualsInfo(UserEntry userEntry)
        {
            Ensure.ArgumentNotNull(userEntry, nameof(userEntry));

            var currenciesAccrualInfo = currencyAccrualInfoRepository.GetAll().FirstOrDefault((x) => x.UserId == userEntry.Id);
            if (currenciesAccrualInfo != null)
                return currenciesAccrualInfo;

            currenciesAccrualInfo = new CurrencyAccrualInfoEntry
            {
                UserId = userEntry.Id,
                UpdateTimestamp = 0,
                UpdateSessionId = 0
            };
            currencyAccrualInfoRepository.Add(currenciesAccrualInfo);
            return currenciesAccrualInfo;
        }

        private void ClearCurrencyAccrualsOfUser(UserEntry userEntry)
        {
            Ensure.ArgumentNotNull(userEntry, nameof(userEntry));

            // The matches are copied first so that removing entries does not alter the sequence
            // being enumerated.
            foreach (var resource in currencyAccrualRepository.GetAll().Where((x) => x.UserId == userEntry.Id).ToArray())
            {
                currencyAccrualRepository.Remove(resource);
            }

            // Stamps the info entry even when the user had no tallies to remove.
            UpdateCurrencyAccrualsInfo(userEntry);
        }

        private void UpdateCurrencyAccrualsInfo(UserEntry userEntry)
        {
            Ensure.ArgumentNotNull(userEntry, nameof(userEntry));

            var currenciesAccrualInfo = GetCurrencyAccrualsInfo(userEntry);
            currenciesAccrualInfo.UpdateSessionId = userEntry.SessionId;
            currenciesAccrualInfo.UpdateTimestamp = Time.GetTimestampInMilliseconds();
            currencyAccrualInfoRepository.Update(currenciesAccrualInfo);
        }

        private IReadOnlyDictionary<string, IReadOnlyDictionary<string, long>> GetResources(UserEntry userEntry, EAccrualType type, long numberOfCurrencies)
        {
            // Filters to the user and type, groups by source, keeps the first numberOfCurrencies
            // groups in repository order and maps each to a name-to-amount dictionary. Example:
            // sources A and B with a cap of 1 yield only A, with all its names. Convert.ToInt32
            // throws OverflowException for a cap outside the int range, and a zero or negative cap
            // gives an empty map through Take.
            return currencyAccrualRepository.GetAll().Where((x) => x.UserId == userEntry.Id && x.Type == type)
                                                     .GroupBy(y => y.Source)
                                                     .Take(Convert.ToInt32(numberOfCurrencies))
                                                     .ToDictionary(z => z.Key, g => (IReadOnlyDictionary<string, long>)g.ToDictionary(u => u.Name, t => t.Amount));
        }
    }
}
