/*
 * Declares a releasable user-management contract covering initialization, the active and default
 * user, level, location, tutorial steps and backend ids. It also raises events for level changes,
 * user changes and deletions, plus a synchronous Action when identifiers are erased. Users are
 * addressed by string ids in most members, but by long ids in GetLevelOfUser and OnUserDeleted.
 */
using System;
using System.Threading.Tasks;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Domain.Entities;
using LansaVan.Core.Internal.Storages.Entries;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal interface IUserService : IReleasable
    {
        event Action OnIdentifiersErased;
        
        bool IsInitialized { get; }

        /// <summary>
        /// This is paired with the IsInitialized property above.
        /// </summary>
        void Initialize();

        bool IsUserActive { get; }

        bool IsDefaultUser { get; }

        bool IsLevelResourcesSuspended { get; set; }

        bool IsBalanceSent { get; set; }

        bool HasLansaVanIds { get; }

        bool NeedResetLansaVanIds { get; }

        int GetUserLevel();

        /// <summary>
        /// Setting the level is asynchronous, while GetUserLevel is synchronous.
        /// </summary>
        Task SetUserLevel(int level);

        /// <summary>
        /// The active user is exposed both by a string id and by a long LansaVan id.
        /// </summary>
        string ActiveUserId { get; }

        long ActiveUserLansaVanId { get; }

        LocationEntity GetLocation();

        /// <summary>
        /// The difficulty is nullable, so a location can be activated without one.
        /// </summary>
        void ActivateLocation(string name, int? difficulty, string source);

        void ClearLocation(bool writeLog);
        
        void ResetUserToDefault();
        
        /// <summary>
        /// The dropDefault flag tells the call whether to drop the default user.
        /// </summary>
        void ChangeUserId(string userId, bool dropDefault);

        void ReplaceUserId(string fromUserId, string toUserId);

        /// <summary>
        /// Activation is asynchronous, while CreateUser and RemoveUser are synchronous.
        /// </summary>
        Task ActivateUser(string userId);

        void CreateUser(string userId, bool isDefault);

        bool Contains(string userId);
        
        void RemoveUser(string userId);
        
        Task RemoveInactiveUsers();

        bool IsTutorialStepMarked(long step);
        
        void MarkTutorialStep(long step);
        
        void DropBackendIdsForAllUsers();

        /// <summary>
        /// This is looked up by a long user id rather than the string ids used elsewhere.
        /// </summary>
        int GetLevelOfUser(long userId);

        /// <summary>
        /// In some cases, for example act.config or RefreshIdentifiers, the server is asking for backendIds of users.
        /// But server backendIds should not affect the client state if the sdk is launched without Internet connection.
        /// </summary>
        bool AlwaysNeedBackendIdsRequest { get; set; }
        
        event Func<Task> OnLevelChanged;
        event Func<UserEntry, Task> OnUserChanged;
        /// <summary>
        /// Handlers receive the deleted users as an array of long ids.
        /// </summary>
        event Func<long[], Task> OnUserDeleted;
    }
    
}
