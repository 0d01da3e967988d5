/*
 * Keeps per-user running totals of named level resources, split into spent, earned and bought
 * kinds, as entries in a repository. Every add and read first asks the state manager for the
 * active user and works only on entries carrying that user's id. An add either inserts a new entry
 * or adds to the matching one, clamping the updated total into the range 1 to Int32.MaxValue.
 * Release drops both dependencies, so the other methods need them and should not be called after
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal sealed class LevelResourceService : ILevelResourceService, IReleasable
    {
        private IStateManager stateManager;
        private IRepository<LevelResourceEntry> levelResourceRepository;

        public LevelResourceService(IStateManager stateManager, IRepository<LevelResourceEntry> levelResourceRepository)
        {
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(levelResourceRepository, "levelResourceRepository");

            this.stateManager = stateManager;
            this.levelResourceRepository = levelResourceRepository;
        }

        public void ClearResources()
        {
            var activeUser = stateManager.GetActiveUser();
            // ToArray copies the matching entries first, so the removals do not change the
            // sequence being enumerated.
            foreach (var item in levelResourceRepository.GetAll().Where(x => x.UserId == activeUser.Id).ToArray())
            {
                levelResourceRepository.Remove(item);
            }
        }

        public void AddSpentResources(IReadOnlyDictionary<string, int> resources)
        {
            Ensure.ArgumentNotNull(resources, "resources");

            foreach (KeyValuePair<string, int> resource in resources)
            {
                // Each key is added on its own, so a name the user already has in the spent kind
                // grows its existing total rather than getting a second entry.
                AddResource(ResourceType.Spent, resource.Key, resource.Value);
            }
        }

        public void AddAccrualResource(EAccrualType type, string name, int amount)
        {
            ResourceType resourceType;
            switch (type)
            {
                case EAccrualType.Earned:
                    resourceType = ResourceType.Earned;
                    break;

                case EAccrualType.Bought:
                    resourceType = ResourceType.Bought;
                    break;

                default:
                    // Any accrual type other than Earned or Bought throws here, before anything is
                    // read or stored.
                    throw new ArgumentOutOfRangeException("type", type, null);
            }

            AddResource(resourceType, name, amount);
        }

        public IReadOnlyDictionary<string, long> GetSpentResources(long numberOfCurrencies)
        {
            return GetResources(ResourceType.Spent, numberOfCurrencies);
        }

        public IReadOnlyDictionary<string, long> GetEarnedResources(long numberOfCurrencies)
        {
            return GetResources(ResourceType.Earned, numberOfCurrencies);
        }

        public IReadOnlyDictionary<string, long> GetBoughtResources(long numberOfCurrencies)
        {
            return GetResources(ResourceType.Bought, numberOfCurrencies);
        }

        private void AddResource(ResourceType type, string name, int amount)
        {
            var activeUser = stateManager.GetActiveUser();

            // An entry is matched on user, kind and exact name, and only the first match is used.
            var levelResourceEntry = levelResourceRepository.GetAll().FirstOrDefault(x => x.UserId == activeUser.Id && x.Type == type && x.Name == name);
            if (levelResourceEntry == null)
            {
                levelResourceEntry = new LevelResourceEntry
                {
                    UserId = activeUser.Id,
                    Type = type,
                    Name = name,
                    Amount = amount
                };

                // A new entry stores the amount as given; the clamping below applies only when an
                // existing total is updated.
                levelResourceRepository.Add(levelResourceEntry);

                Log.Debug(this, DebugLogs.InsertLevelUpResource(activeUser.Id, type, name, amount));
            }
            else
            {
                // The sum is taken as long, so adding to a total near Int32.MaxValue cannot wrap
                // before the range checks below.
                long result = levelResourceEntry.Amount + amount;
                switch (result)
                {
                    // A total of zero or less is stored as 1, not removed; for example 3 plus -5
                    // gives -2, which becomes 1 and logs an error.
                    case long minimum when minimum < 1:
                        levelResourceEntry.Amount = 1;
                        levelResourceRepository.Update(levelResourceEntry);

                        Log.Error(this, ErrorLogs.LevelUpResourceIsOverflowed(name));

                        break;

                    // For example Int32.MaxValue plus 10 exceeds the bound and is stored as
                    // Int32.MaxValue.
                    case long maximum when maximum > Int32.MaxValue:
                        levelResourceEntry.Amount = Int32.MaxValue;
                        levelResourceRepository.Update(levelResourceEntry);

                        Log.Error(this, ErrorLogs.LevelUpResourceIsOverflowed(name));

                        break;

                    default:
                        levelResourceEntry.Amount = result;
                        levelResourceRepository.Update(levelResourceEntry);
                        break;
                }

                // This logs the amount as stored, after any clamping.
                Log.Debug(this, DebugLogs.UpdateLevelUpResource(activeUser.Id, type, name, levelResourceEntry.Amount));
            }
        }

        private IReadOnlyDictionary<string, long> GetResources(ResourceType type, long numberOfCurrencies)
        {
            var activeUser = stateManager.GetActiveUser();

            // Take keeps at most numberOfCurrencies entries in repository order; Convert.ToInt32
            // throws for a count outside the int range, and a negative count yields an empty
            // dictionary.
            return levelResourceRepository.GetAll()
                .Where(x => x.UserId == activeUser.Id && x.Type == type)
                .Take(Convert.ToInt32(numberOfCurrencies))
                .ToDictionary(y => y.Name, z => z.Amount);
        }

        public void Release()
        {
            stateManager = null;
            levelResourceRepository = null;
        }
    }
}
