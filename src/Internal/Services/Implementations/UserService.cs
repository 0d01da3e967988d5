/*
 * Manages the users of the active project: creating, activating, renaming and removing them, and
 * reading or writing fields of the active user that the state manager holds. Initialize must run
 * first; it restores the active user from the project's ActiveUserId, and most members throw until
 * it has run. Identity changes (ChangeUserId, ReplaceUserId, ActivateUser) first clear backend ids
 * on every stored user through DropBackendIdsForAllUsers, which raises OnIdentifiersErased if any
 * were set. Removing a user deletes its rows from each per-user repository before deleting the
 * user row itself. Release drops all dependency references.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Domain.Entities;
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;

namespace LansaVan.Core.Internal.Services.Implementations
{
    /// <summary>
    /// Implements IReleasable so that its owner can call Release and drop every repository and
    /// state manager reference.
    /// </summary>
    internal class UserService : IUserService, IReleasable
    {
        /// <summary>
        /// Holds the active project and the active user. Members here change the returned UserEntry
        /// in place and then persist it with userRepository.Update.
        /// </summary>
        private IStateManager stateManager;
        private IRepository<ProjectEntry> projectRepository;
        private IRepository<UserEntry> userRepository;
        private IRepository<TutorialStepMarkEntry> tutorialStepMarkRepository;
        private IRepository<CurrencyAccrualInfoEntry> currencyAccrualsInfoRepository;
        private IRepository<CurrencyAccrualEntry> currencyAccrualRepository;
        private IRepository<EventEntry> eventRepository;
        private IRepository<LevelResourceEntry> levelResourceRepository;
        private IRepository<PackageEntry> packageRepository;
        private IRepository<UserParameterEntry> userParameterRepository;
        private IRepository<UserParametersInfoEntry> userParametersInfoRepository;
        private IRepository<ABTestsExperimentStateEntity> abTestsExperimentStateRepository;

        /// <summary>
        /// Kept only in memory and never written to a repository. ActivateLocation sets it and
        /// ClearLocation resets it to null.
        /// </summary>
        private LocationEntity locationEntity;

        public UserService(IStateManager stateManager, IRepository<ProjectEntry> projectRepository, IRepository<UserEntry> userRepository, IRepository<TutorialStepMarkEntry> tutorialStepMarkRepository,
            IRepository<CurrencyAccrualInfoEntry> currencyAccrualsInfoRepository, IRepository<CurrencyAccrualEntry> currencyAccrualRepository, IRepository<EventEntry> eventRepository,
            IRepository<LevelResourceEntry> levelResourceRepository, IRepository<PackageEntry> packageRepository, IRepository<UserParameterEntry> userParameterRepository,
            IRepository<UserParametersInfoEntry> userParametersInfoRepository, IRepository<ABTestsExperimentStateEntity> abTestsExperimentStateRepository)
        {
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
            Ensure.ArgumentNotNull(projectRepository, nameof(projectRepository));
            Ensure.ArgumentNotNull(userRepository, nameof(userRepository));
            Ensure.ArgumentNotNull(tutorialStepMarkRepository, nameof(tutorialStepMarkRepository));
            Ensure.ArgumentNotNull(currencyAccrualsInfoRepository, nameof(currencyAccrualsInfoRepository));
            Ensure.ArgumentNotNull(currencyAccrualRepository, nameof(currencyAccrualRepository));
            Ensure.ArgumentNotNull(eventRepository, nameof(eventRepository));
            Ensure.ArgumentNotNull(levelResourceRepository, nameof(levelResourceRepository));
            Ensure.ArgumentNotNull(packageRepository, nameof(packageRepository));
            Ensure.ArgumentNotNull(userParameterRepository, nameof(userParameterRepository));
            Ensure.ArgumentNotNull(userParametersInfoRepository, nameof(userParametersInfoRepository));
            Ensure.ArgumentNotNull(abTestsExperimentStateRepository, nameof(abTestsExperimentStateRepository));

            this.stateManager = stateManager;
            this.projectRepository = projectRepository;
            this.userRepository = userRepository;
            this.tutorialStepMarkRepository = tutorialStepMarkRepository;
            this.currencyAccrualsInfoRepository = currencyAccrualsInfoRepository;
            this.currencyAccrualRepository = currencyAccrualRepository;
            this.eventRepository = eventRepository;
            this.levelResourceRepository = levelResourceRepository;
            this.packageRepository = packageRepository;
            this.userParameterRepository = userParameterRepository;
            this.userParametersInfoRepository = userParametersInfoRepository;
            this.abTestsExperimentStateRepository = abTestsExperimentStateRepository;
        }

        /// <summary>
        /// Only Initialize sets this, and nothing here sets it back to false, including Release.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public bool AlwaysNeedBackendIdsRequest { get; set; } = false;

        /// <summary>
        /// Raised synchronously, and only from DropBackendIdsForAllUsers when at least one user had
        /// a nonzero backend id.
        /// </summary>
        public event Action OnIdentifiersErased;
        /// <summary>
        /// These async events are Func&lt;Task&gt; multicast delegates, so Invoke returns only the
        /// last subscriber's task, and only that task is awaited.
        /// </summary>
        public event Func<Task> OnLevelChanged;
        public event Func<UserEntry, Task> OnUserChanged;
        public event Func<long[], Task> OnUserDeleted;

        /// <summary>
        /// A second call throws. If the project's ActiveUserId matches no stored user, for example
        /// on a fresh project, no user is activated. IsUserActive then stays false, but the service
        /// still counts as initialized.
        /// </summary>
        public void Initialize()
        {
            if (IsInitialized)
                throw new Exception("User service is already initialized!");

            var activeProject = stateManager.GetActiveProject();
            // Matches on Id alone and does not filter by ProjectId.
            var activeUser = userRepository.GetAll().FirstOrDefault(x => x.Id == activeProject.ActiveUserId);

            if (activeUser != null)
            {
                stateManager.ActivateUser(activeUser);
            }

            IsInitialized = true;
        }

        /// <summary>
        /// Reads the state manager directly, so unlike most members it works before Initialize.
        /// </summary>
        public bool IsUserActive => stateManager.IsUserActive;

        public bool IsDefaultUser => ReceiveActiveUserProperty(activeUser => activeUser.IsDefault);

        public bool IsLevelResourcesSuspended
        {
            get => ReceiveActiveUserProperty(activeUser => activeUser.IsLevelResourcesSuspended);
            // The setter persists the change through UpdateActiveUser.
            set => UpdateActiveUser(activeUser => activeUser.IsLevelResourcesSuspended = value);
        }

        /// <summary>
        /// The setter changes only the in-memory active user and does not call
        /// userRepository.Update. The value reaches storage only when a later update writes this
        /// user.
        /// </summary>
        public bool IsBalanceSent
        {
            get
            {
                EnsureInitialized();
                return stateManager.GetActiveUser().IsBalanceSent;
            }
            set
            {
                EnsureInitialized();
                stateManager.GetActiveUser().IsBalanceSent = value;
            }
        }

        /// <summary>
        /// A zero LansavanId means no backend id has been assigned yet.
        /// </summary>
        public bool HasLansaVanIds => ReceiveActiveUserProperty(activeUser => activeUser.LansavanId != 0);

        /// <summary>
        /// Returns true when no request timestamp is recorded (0). Otherwise it returns true when
        /// the gap to now reaches the project's LansaVanIdTimeout. For example, a timestamp of
        /// 1,000,000 ms, a current time of 1,060,000 ms and a timeout of 60,000 give a gap of
        /// 60,000 ≥ 60,000, so the result is true. Math.Abs also counts a timestamp that lies in
        /// the future.
        /// </summary>
        public bool NeedResetLansaVanIds
        {
            get
            {
                // Uses the identifiers' timestamp, not the per-user LansavanIdTimestamp that
                // DropBackendIdsForAllUsers zeroes.
                var lastRemoteRequestTimestamp = stateManager.GetIdentifiers().LansavanIdTimestamp;

                if (lastRemoteRequestTimestamp == 0)
                    return true;

                var deviceIdTimeout = stateManager.GetActiveProject().LansaVanIdTimeout;

                return Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - lastRemoteRequestTimestamp) >= deviceIdTimeout;
            }
        }

        /// <summary>
        /// Level is stored in another numeric type and cast to int here.
        /// </summary>
        public int GetUserLevel() => ReceiveActiveUserProperty(activeUser => (int) activeUser.Level);

        /// <summary>
        /// Persists the new level before awaiting OnLevelChanged, so handlers see the updated
        /// value. No range check is made on the level.
        /// </summary>
        public async Task SetUserLevel(int level)
        {
            UpdateActiveUser(activeUser => activeUser.Level = level);

            if (OnLevelChanged != null)
                await OnLevelChanged.Invoke().ConfigureAwait(false);
        }

        public string ActiveUserId => ReceiveActiveUserProperty(activeUser => activeUser.CrossPlatformId);

        public long ActiveUserLansaVanId => ReceiveActiveUserProperty(activeUser => activeUser.LansavanId);

        /// <summary>
        /// Returns null if no location has been activated or after ClearLocation.
        /// </summary>
        public LocationEntity GetLocation()
        {
            EnsureInitialized();

            return locationEntity;
        }

        /// <summary>
        /// Replaces any previous location. The timestamp records the moment of activation in
        /// milliseconds.
        /// </summary>
        public void ActivateLocation(string name, int? difficulty, string source)
        {
            EnsureInitialized();

            var timestamp = Time.GetTimestampInMilliseconds();

            locationEntity = new LocationEntity(name, source, difficulty, timestamp);
        }

        public void ClearLocation(bool writeLog)
        {
            EnsureInitialized();

            // Logs only when writeLog is set and a location actually existed.
            if (writeLog && locationEntity != null)
                Log.Debug(this, DebugLogs.LocationHasBeenCanceled(locationEntity.Name));

            locationEntity = null;
        }

        /// <summary>
        /// Sets the active user's id to the device id and marks the user as default. It throws only
        /// if some other user in the project already holds the device id. Unlike ChangeUserId, it
        /// does not drop backend ids and it clears PreviousCrossPlatformId instead of keeping the
        /// old id.
        /// </summary>
        public void ResetUserToDefault()
        {
            EnsureInitialized();
            var activeUser = stateManager.GetActiveUser();

            var identifiers = stateManager.GetIdentifiers();

            // The first condition skips the conflict check when the active user already holds the
            // device id, because Contains would then find that user itself.
            if (activeUser.CrossPlatformId != identifiers.DeviceId && Contains(identifiers.DeviceId))
                throw new Exception("Exist other user with device id as user id!");

            activeUser.CrossPlatformId = identifiers.DeviceId;
            activeUser.PreviousCrossPlatformId = null;
            activeUser.IsDefault = true;
            userRepository.Update(activeUser);
        }

        /// <summary>
        /// All checks run before anything changes. The backend ids of all users are then cleared
        /// before the rename. The old id is kept in PreviousCrossPlatformId. With dropDefault
        /// false, IsDefault is left unchanged.
        /// </summary>
        public void ChangeUserId(string userId, bool dropDefault)
        {
            EnsureInitialized();
            var activeUser = stateManager.GetActiveUser();

            if (activeUser.CrossPlatformId == userId)
                throw new Exception("The current user already has same user id!");

            if (Contains(userId))
                throw new Exception("User with same user id already exist!");

            DropBackendIdsForAllUsers();

            activeUser.PreviousCrossPlatformId = activeUser.CrossPlatformId;
            activeUser.CrossPlatformId = userId;

            if (dropDefault) 
                activeUser.IsDefault = false;

            userRepository.Update(activeUser);
        }

        /// <summary>
        /// Renames any user of the active project, not only the active one. It always clears
        /// IsDefault and records the previous id.
        /// </summary>
        public void ReplaceUserId(string fromUserId, string toUserId)
        {
            EnsureInitialized();
            Ensure.ArgumentNotNullOrEmpty(fromUserId, nameof(fromUserId));
            Ensure.ArgumentNotNullOrEmpty(toUserId, nameof(toUserId));

            if (!Contains(fromUserId))
                throw new Exception($"User with fromUserId({fromUserId}) ID is not exist!");

            if (Contains(toUserId))
                throw new Exception($"User with toUserId({toUserId}) ID is exist! Remove user with toUserId({toUserId}) ID before use that ID.");

            DropBackendIdsForAllUsers();

            var activeProject = stateManager.GetActiveProject();
            // First cannot fail here, because Contains(fromUserId) passed with the same project
            // filter.
            var currentUser = userRepository.GetAll().First(x => x.ProjectId == activeProject.Id && x.CrossPlatformId == fromUserId);
            currentUser.PreviousCrossPlatformId = currentUser.CrossPlatformId;
            currentUser.CrossPlatformId = toUserId;
            currentUser.IsDefault = false;
            userRepository.Update(currentUser);
        }

        /// <summary>
        /// Switches the active user and saves the project's ActiveUserId, so that Initialize
        /// restores this user later. previousUser is captured before the switch and passed to
        /// OnUserChanged; it is null when no user was active.
        /// </summary>
        public async Task ActivateUser(string userId)
        {
            EnsureInitialized();

            if(!Contains(userId))
                throw new Exception("User with same user id is not exist!");

            // Throws only when the requested user is the one already active.
            if (IsUserActive && ActiveUserId == userId)
                throw new Exception("This user is already active!");

            UserEntry previousUser = null;

            if (stateManager.IsUserActive)
                previousUser = stateManager.GetActiveUser();

            var activeProject = stateManager.GetActiveProject();
            var newCurrentUser = userRepository.GetAll().First(x => x.ProjectId == activeProject.Id && x.CrossPlatformId == userId);

            // Backend ids are cleared before the project points at the new user, so the incoming
            // user has no stale backend ids.
            DropBackendIdsForAllUsers();
            
            activeProject.ActiveUserId = newCurrentUser.Id;
            projectRepository.Update(activeProject);
            stateManager.ActivateUser(newCurrentUser);
            // Set after activation on the in-memory entry and not persisted here, so the new
            // user's balance counts as unsent for this session.
            newCurrentUser.IsBalanceSent = false;

            if (OnUserChanged != null)
                await OnUserChanged.Invoke(previousUser).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the user without activating it. A new user starts at level 1 with all backend ids
        /// and session data at zero. isDefault is true unless the caller passes false.
        /// </summary>
        public void CreateUser(string userId, bool isDefault = true)
        {
            EnsureInitialized();
            var activeProject = stateManager.GetActiveProject();

            if (Contains(userId))
                throw new Exception("User with same user id already exist!");

            var user = new UserEntry
            {
                ProjectId = activeProject.Id,
                IsDefault = isDefault,
                CrossPlatformId = userId,
                Level = 1,
                LastBackground = 0,
                LastForeground = 0,
                IsLevelResourcesSuspended = false,
                SessionId = 0,
                LansavanId = 0,
                CrossPlatformLansavanId = 0
            };

            userRepository.Add(user);
        }

        /// <summary>
        /// Scoped to the active project, so the same id may exist in another project without
        /// matching.
        /// </summary>
        public bool Contains(string userId)
        {
            EnsureInitialized();
            var activeProject = stateManager.GetActiveProject();
            return userRepository.GetAll().Any(x => x.ProjectId == activeProject.Id && x.CrossPlatformId == userId);
        }

        public bool ContainsDefaultUser()
        {
            EnsureInitialized();
            var activeProject = stateManager.GetActiveProject();
            return userRepository.GetAll().Any(x => x.ProjectId == activeProject.Id && x.IsDefault);
        }

        /// <summary>
        /// Throws if no user of the active project has this id. It does not check whether the user
        /// is the active one.
        /// </summary>
        public void RemoveUser(string userId)
        {
            EnsureInitialized();
            var activeProject = stateManager.GetActiveProject();
            var userEntry = userRepository.GetAll().FirstOrDefault(x => x.ProjectId == activeProject.Id && x.CrossPlatformId == userId);

            if (userEntry == null)
                throw new Exception("User with such user id are not exist!");

            RemoveUser(userEntry);
        }

        /// <summary>
        /// Deletes every dependent row tied to the user's numeric Id in each per-user repository,
        /// and deletes the user row last. ToArray takes a snapshot of the matches before Remove
        /// runs, so each repository is not changed while it is being enumerated. No events are
        /// raised here.
        /// </summary>
        private void RemoveUser(UserEntry userEntry)
        {
            Ensure.ArgumentNotNull(userEntry, nameof(userEntry));
            foreach (var userPropertiesEntry in userParametersInfoRepository.GetAll().Where(x => x.UserId == userEntry.Id).ToArray())
                userParametersInfoRepository.Remove(userPropertiesEntry);

            foreach (var userParameterEntry in userParameterRepository.GetAll().Where(x => x.UserId == userEntry.Id).ToArray())
                userParameterRepository.Remove(userParameterEntry);

            foreach (var eventEntry in eventRepository.GetAll().Where(x => x.UserId == userEntry.Id).ToArray())
                eventRepository.Remove(eventEntry);

            foreach (var packageEntry in packageRepository.GetAll().Where(x => x.UserId == userEntry.Id).ToArray())
                packageRepository.Remove(packageEntry);

            foreach (var levelResourceEntry in levelResourceRepository.GetAll().Where(x => x.UserId == userEntry.Id).ToArray())
                levelResourceRepository.Remove(levelResourceEntry);

            foreach (var currencyAccrualInfoEntry in currencyAccrualsInfoRepository.GetAll().Where(x => x.UserId == userEntry.Id).ToArray())
                currencyAccrualsInfoRepository.Remove(currencyAccrualInfoEntry);

            foreach (var currencyAccrualEntry in currencyAccrualRepository.GetAll().Where(x => x.UserId == userEntry.Id).ToArray())
                currencyAccrualRepository.Remove(currencyAccrualEntry);

            foreach (var tutorialStepMarkEntry in tutorialStepMarkRepository.GetAll().Where(x => x.UserId == userEntry.Id).ToArray())
                tutorialStepMarkRepository.Remove(tutorialStepMarkEntry);

            foreach (var experimentStateEntry in abTestsExperimentStateRepository.GetAll().Where(x => x.UserId == userEntry.Id).ToArray())
                abTestsExperimentStateRepository.Remove(experimentStateEntry);
            
            foreach (var user in userRepository.GetAll().Where(x => x.Id == userEntry.Id).ToArray())
                userRepository.Remove(user);
        }

        /// <summary>
        /// Removes every user of the active project except the active one, and then reports their
        /// numeric ids through OnUserDeleted. There is no EnsureInitialized here, and GetActiveUser
        /// must return a user.
        /// </summary>
        public async Task RemoveInactiveUsers()
        {
            var activeProject = stateManager.GetActiveProject();
            var activeUser = stateManager.GetActiveUser();
            var usersToRemove = userRepository.GetAll().Where(x => x.ProjectId == activeProject.Id && x.Id != activeUser.Id).ToArray();

            // With nothing to remove, it returns without logging and without raising the event.
            if (usersToRemove.Length == 0)
                return;

            var usersToRemoveNames = usersToRemove.Select(x => x.CrossPlatformId).ToArray();
            // The ids are captured before removal because the entries are deleted next.
            var usersToRemoveIds = usersToRemove.Select(x => x.Id).ToArray();

            Log.Debug(this, DebugLogs.RemoveInactiveUsers(usersToRemoveNames));

            foreach (var userEntry in usersToRemove)
                RemoveUser(userEntry);

            if (OnUserDeleted != null)
                await OnUserDeleted.Invoke(usersToRemoveIds).ConfigureAwait(false);
        }

        /// <summary>
        /// Marks are kept per active user, so the same step can be marked separately for each user.
        /// </summary>
        public bool IsTutorialStepMarked(long step)
        {
            EnsureInitialized();
            var activeUser = stateManager.GetActiveUser();

            return tutorialStepMarkRepository.GetAll().Any(x => x.UserId == activeUser.Id && x.Step == step);
        }

        public void MarkTutorialStep(long step)
        {
            EnsureInitialized();

            // Marking the same step twice throws instead of adding a duplicate row.
            if (IsTutorialStepMarked(step))
                throw new Exception("This tutorial step already marked!");

            var activeUser = stateManager.GetActiveUser();
            var tutorialStepMarkEntry = new TutorialStepMarkEntry
            {
                UserId = activeUser.Id,
                Step = step
            };

            tutorialStepMarkRepository.Add(tutorialStepMarkEntry);
        }

        /// <summary>
        /// Works on every stored user, not only those of the active project. It writes each user
        /// even when its ids are already zero. For example, with two users whose LansavanId are 0
        /// and 42, both are updated and OnIdentifiersErased fires once.
        /// </summary>
        public void DropBackendIdsForAllUsers()
        {
            EnsureInitialized();
            var users = userRepository.GetAll();

            var hadBackendIds = false;
            foreach (var user in users)
            {
                if (user.LansavanId != 0 || user.CrossPlatformLansavanId != 0)
                    hadBackendIds = true;

                user.LansavanId = 0;
                user.CrossPlatformLansavanId = 0;
                user.LansavanIdTimestamp = 0;

                userRepository.Update(user);
            }

            if (hadBackendIds)
                OnIdentifiersErased?.Invoke();
        }

        /// <summary>
        /// No initialization check and no project filter. First throws if no user has this numeric
        /// id.
        /// </summary>
        public int GetLevelOfUser(long userId)
        {
            return (int)userRepository.GetAll().First(x => x.Id == userId).Level;
        }

        /// <summary>
        /// Shared getter for active-user properties. It requires initialization and reads from the
        /// state manager's current user.
        /// </summary>
        private T ReceiveActiveUserProperty<T>(Func<UserEntry, T> getter)
        {
            Ensure.ArgumentNotNull(getter, nameof(getter));
            EnsureInitialized();

            var activeUser = stateManager.GetActiveUser();
            return getter(activeUser);
        }

        /// <summary>
        /// Applies the change to the active user and then persists it, so the state manager's copy
        /// and storage are both updated.
        /// </summary>
        private void UpdateActiveUser(Action<UserEntry> updater)
        {
            Ensure.ArgumentNotNull(updater, nameof(updater));
            EnsureInitialized();

            var activeUser = stateManager.GetActiveUser();
            updater(activeUser);
            userRepository.Update(activeUser);
        }

        /// <summary>
        /// Called at the start of most public members.
        /// </summary>
        private void EnsureInitialized()
        {
            if(!IsInitialized)
                throw new Exception("User service is not initialized!");
        }

        /// <summary>
        /// Sets every dependency to null. IsInitialized stays true and locationEntity is kept.
        /// </summary>
        public void Release()
        {
            stateManager = null;
            projectRepository = null;
            userRepository = null;
            tutorialStepMarkRepository = null;
            currencyAccrualsInfoRepository = null;
            currencyAccrualRepository = null;
            eventRepository = null;
            levelResourceRepository = null;
            packageRepository = null;
            userParameterRepository = null;
            userParametersInfoRepository = null;
            abTestsExperimentStateRepository = null;
        }
    }
}
