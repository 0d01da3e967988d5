/*
 * Stores analytics events per user and hands each stored event to the events controller. Adding is
 * skipped when the active project has tracking unavailable or the exclude settings block all
 * events. After an event is added for the active user, that user's stored event count is compared
 * with the project's CountForRequest, and OnFullStack is raised once the count reaches it.
 * Counting and clearing act on the active user only.
 */
using System;
using System.Linq;
using LansaVan.Core.Internal;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Controllers;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Parameters;
using LansaVan.Core.Internal.Domain.Entities.Events;
using LansaVan.Core.Internal.Storages.Entries;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Modules.Analytics;

#pragma warning disable 1591

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal class EventService : IEventService, IReleasable
    {
        private IStateManager stateManager;
        private IEventsController eventController;
        private IRepository<UserEntry> userRepository;
        private IRepository<EventEntry> eventRepository;

        /// <summary>
        /// Raised after each add for the active user while their stored count is at or above
        /// CountForRequest, so it can fire repeatedly until the events are cleared.
        /// </summary>
        public event Action OnFullStack;
        
        public long Count
        {
            get
            {
                var activeUser = stateManager.GetActiveUser();
                return eventRepository.GetAll().Count(x => x.UserId == activeUser.Id);
            }
        }

        public EventService(IStateManager stateManager, IEventsController eventController, IRepository<UserEntry> userRepository, IRepository<EventEntry> eventRepository)
        {
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
            Ensure.ArgumentNotNull(eventController, nameof(eventController));
            Ensure.ArgumentNotNull(userRepository, nameof(userRepository));
            Ensure.ArgumentNotNull(eventRepository, nameof(eventRepository));

            this.stateManager = stateManager;
            this.eventController = eventController;
            this.userRepository = userRepository;
            this.eventRepository = eventRepository;
        }

        public void Release()
        {
            stateManager = null;
            userRepository = null;
            eventRepository = null;
        }

        public void AddEvent(IEventEntity eventEntity)
        {
            Ensure.ArgumentNotNull(eventEntity, nameof(eventEntity));
            
            // Tracking is checked first, so the exclude check and its debug log only run when
            // tracking is available.
            if (!stateManager.GetActiveProject().TrackingAvailable || !ValidateExcludeAll())
                return;

            var userEntry = stateManager.GetActiveUser();
            AddEventForUser(eventEntity, userEntry);
        }

        public void AddEventOrReplace(IEventEntity eventEntity)
        {
            Ensure.ArgumentNotNull(eventEntity, nameof(eventEntity));
            
            if (!stateManager.GetActiveProject().TrackingAvailable || !ValidateExcludeAll())
                return;

            var activeUser = stateManager.GetActiveUser();
            var eventCode = eventEntity.GetCode();
            // Removes all of the active user's events with the same code before adding, leaving a
            // single event of that code.
            foreach (var item in eventRepository.GetAll().Where(x => x.UserId == activeUser.Id && x.Code == eventCode).ToArray())
            {
                eventRepository.Remove(item);
            }
            AddEventForUser(eventEntity, activeUser);
        }

        public void AddEventForUser(IEventEntity eventEntity, long userId)
        {
            Ensure.ArgumentNotNull(eventEntity, nameof(eventEntity));
            
            if (!stateManager.GetActiveProject().TrackingAvailable || !ValidateExcludeAll())
                return;

            // First throws InvalidOperationException when no stored user has userId; this lookup
            // only runs after both tracking checks pass.
            var userEntry = userRepository.GetAll().First((x) => x.Id == userId);
            AddEventForUser(eventEntity, userEntry);
        }

        private void AddEventForUser(IEventEntity eventEntity, UserEntry userEntry)
        {
            Ensure.ArgumentNotNull(eventEntity, nameof(eventEntity));
            Ensure.ArgumentNotNull(userEntry, nameof(userEntry));
            
            var eventEntry = new EventEntry
            {
                UserId = userEntry.Id,
                Code = eventEntity.GetCode(),
                Json = eventEntity.GetJson()
            };
            eventRepository.Add(eventEntry);
            Log.Info(this, InfoLogs.CreateNewEvent(eventEntity));
            
            // The entry is stored before the controller sees it, so the controller receives an
            // event already in the repository.
            eventController.ProcessEvent(eventEntry);
            // The full-stack check counts only the active user's events, so it is skipped when the
            // event was added for another user.
            if (stateManager.GetActiveUser() == userEntry)
            {
                CheckForFullStack();
            }
        }

        /// <summary>
        /// Only the active user's events are removed; other users' events stay stored.
        /// </summary>
        public void Clear()
        {
            var activeUser = stateManager.GetActiveUser();
            foreach (var item in eventRepository.GetAll().Where(x => x.UserId == activeUser.Id).ToArray())
            {
                eventRepository.Remove(item);
            }
        }

        private bool ValidateExcludeAll()
        {
            if (stateManager.GetExclude().All)
            {
                Log.Debug(this, "Error: The event couldn't be added because all events restricted by backend!");
                return false;
            }

            return true;
        }

        private void CheckForFullStack()
        {
            var project = stateManager.GetActiveProject();
            var activeUser = stateManager.GetActiveUser();
            // Example: with CountForRequest 50, the 50th stored event raises OnFullStack, and so
            // does each later one until Clear empties the user's events.
            if (eventRepository.GetAll().Count(x => x.UserId == activeUser.Id) >= project.CountForRequest)
            {
                OnFullStack?.Invoke();
            }
        }
    }
}
