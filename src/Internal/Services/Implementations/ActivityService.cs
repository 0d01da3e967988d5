/*
 * Tracks the active user's session timing by stamping foreground and background times on the user
 * entry taken from the state manager, and saving that entry through the user repository.
 * StartActivity decides whether a new session begins and marks activity as started.
 * UpdateLastForegroundCheckTime refreshes the foreground mark while activity is on. StopActivity
 * ends activity and reports the elapsed time.
 */
using System;
using System.Linq;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal sealed class ActivityService : IActivityService, IReleasable
    {
        public bool IsActive { get; private set; }

        /// <summary>
        /// Read from the active user on each access, so it reflects the id that StartActivity last
        /// assigned.
        /// </summary>
        public long SessionId { get { return this.stateManager.GetActiveUser().SessionId; } }

        private IStateManager stateManager;
        private IRepository<UserEntry> userRepository;

        public ActivityService(IStateManager stateManager, IRepository<UserEntry> userRepository)
        {
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(userRepository, "userRepository");

            this.stateManager = stateManager;
            this.userRepository = userRepository;
        }

        public void Release()
        {
            this.stateManager = null;
            this.userRepository = null;
        }

        public bool StartActivity()
        {
            var projectEntry = this.stateManager.GetActiveProject();
            var userEntry = this.stateManager.GetActiveUser();

            long timestamp = Time.GetTimestampInMilliseconds();

            bool isUserStart = false;

            // A new session starts only when the gap since the last foreground mark exceeds the
            // project timeout; e.g. timeout 30000, last foreground 100000, now 140000 gives 40000
            // > 30000, so the session id becomes 140000. A gap exactly equal to the timeout keeps
            // the old session.
            if (projectEntry.SessionTimeout < timestamp - userEntry.LastForeground)
            {
                userEntry.SessionId = timestamp;
                isUserStart = true;
            }

            // Both marks are reset here, and LastBackground is set only here, so StopActivity
            // measures from this start.
            userEntry.LastBackground = timestamp;
            userEntry.LastForeground = timestamp;

            this.userRepository.Update(userEntry);

            this.IsActive = true;
            return isUserStart;
        }

        public long StopActivity()
        {
            var userEntry = this.stateManager.GetActiveUser();

            var timestamp = Time.GetTimestampInMilliseconds();

            userEntry.LastForeground = timestamp;
            this.userRepository.Update(userEntry);

            this.IsActive = false;
            // Elapsed milliseconds since the last StartActivity; e.g. started at 100000 and
            // stopped at 160000 returns 60000.
            return timestamp - userEntry.LastBackground;
        }

        public void UpdateLastForegroundCheckTime()
        {
            // Valid only between StartActivity and StopActivity; any other time it throws.
            if (!this.IsActive)
            {
                throw new Exception("Activity not active!");
            }
            var userEntry = this.stateManager.GetActiveUser();
            var timestamp = Time.GetTimestampInMilliseconds();

            userEntry.LastForeground = timestamp;
            this.userRepository.Update(userEntry);
        }

        public long GetSessionIdOfUser(long userId)
        {
            // Scans every entry; First throws InvalidOperationException when no entry has this id.
            return userRepository.GetAll().First(x => x.Id == userId).SessionId;
        }
    }
}
