/*
 * Keeps the per-application project record and exposes its settings through the active project
 * held by the state manager. Initialize has to run first. It looks up the stored project by
 * application key and creates one from the configuration defaults if none exists. It then
 * activates the project and, when the device service reports an SDK version change, rewrites the
 * stored exclude JSON. Getters read from stateManager.GetActiveProject(), and setters change that
 * same entry and persist it through projectRepository.Update. Real-currency payment marks are
 * separate repository entries keyed by project Id and order id, which is how a repeated order id
 * is detected.
 */
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Parameters;
using LansaVan.Core.Internal.Restrictions;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;
using LansaVan.Core.Internal.Tools;
using Newtonsoft.Json.Linq;
using LansaVan.Core.External.Resources;
using System.Linq;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal class ProjectService : IProjectService, IReleasable
    {
        private IStateManager stateManager;
        private IRepository<ProjectEntry> projectRepository;
        private IRepository<RealCurrencyPaymentMarkEntry> realCurrencyPaymentMarkRepository;
        private IValidator validator;
        private IDeviceService deviceService;

        public ProjectService(IStateManager stateManager, IRepository<ProjectEntry> projectRepository, IRepository<RealCurrencyPaymentMarkEntry> realCurrencyPaymentMarkRepository, IValidator validator, IDeviceService deviceService)
        {
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(projectRepository, "projectRepository");
            Ensure.ArgumentNotNull(realCurrencyPaymentMarkRepository, "realCurrencyPaymentMarkRepository");
            Ensure.ArgumentNotNull(validator, "validator");
            Ensure.ArgumentNotNull(deviceService, "deviceService");

            this.stateManager = stateManager;
            this.projectRepository = projectRepository;
            this.realCurrencyPaymentMarkRepository = realCurrencyPaymentMarkRepository;
            this.validator = validator;
            this.deviceService = deviceService;
        }

        /// <summary>
        /// Throws if a project is already active, so activation happens only through a single call
        /// per active state.
        /// </summary>
        public void Initialize(string appKey)
        {
            if (stateManager.IsProjectActive)
                throw new System.Exception("Project already active!");

            // Linear scan over all stored projects for an exact ApplicationId match; if several
            // match, the first one returned by the repository wins.
            ProjectEntry project = projectRepository.GetAll().FirstOrDefault(x => x.ApplicationId == appKey);
            if (project == null)
            {
                // A new project is stored before it is activated, so the active entry is always
                // one the repository holds.
                project = InstantiateDefaultProject(appKey);
                projectRepository.Add(project);
            }

            stateManager.ActivateProject(project);

            SdkVersions sdkVersions = deviceService.CheckSdkVersionChanges();
            // A null result is treated as no version change, and migration is skipped entirely.
            if (sdkVersions != null)
            {
                // With a null or empty exclude JSON there is nothing to migrate. Since nothing
                // else follows in the method, this return only skips the log and the migration.
                if (string.IsNullOrEmpty(stateManager.GetActiveProject().ExcludeJson))
                {
                    return;
                }
                Log.Info(this, DebugLogs.SdkVersionUpdated());
                MigrateExcludes(stateManager.GetActiveProject(), sdkVersions);
            }
        }

        private void MigrateExcludes(ProjectEntry project, SdkVersions versions)
        {
            // Migration runs only when the comparison succeeds and yields -1 for the previous SDK
            // version against ExcludeMigrationVersion. A failed comparison or any other result
            // leaves the JSON untouched.
            if (VersionComparer.Compare(versions.Prev, VersionParameters.ExcludeMigrationVersion, out var result) && result == -1)
            {
                var excludeJson = project.ExcludeJson;
                if (excludeJson == null)
                    return;
                var jsonObject = JObject.Parse(excludeJson);
                // The "version" key is nulled before the JSON is passed through ExcludeEvents. The
                // string that ExcludeEvents produces replaces the stored one, and project.Update
                // persists it.
                jsonObject["version"] = null;
                var excludeEvents = new ExcludeEvents(jsonObject.ToString());
                project.ExcludeJson = excludeEvents.GetJson().ToString();
                project.Update();
            }
        }

        /// <summary>
        /// Every setter in this group follows the same pattern: read the active project, change one
        /// field, write it back with projectRepository.Update. All accessors assume Initialize has
        /// already activated a project.
        /// </summary>
        public bool IsUserCounting
        {
            get
            {
                return stateManager.GetActiveProject().IsUserCounting;
            }
            set
            {
                ProjectEntry activeProject = stateManager.GetActiveProject();
                activeProject.IsUserCounting = value;
                projectRepository.Update(activeProject);
            }
        }

        public bool IsReferrerSent
        {
            get
            {
                return stateManager.GetActiveProject().IsReferralSent;
            }
            set
            {
                ProjectEntry activeProject = stateManager.GetActiveProject();
                activeProject.IsReferralSent = value;
                projectRepository.Update(activeProject);
            }
        }

        /// <summary>
        /// Read-only here, as is ServerTime below; no setter is exposed by this service.
        /// </summary>
        public long CountForRequest
        {
            get
            {
                return stateManager.GetActiveProject().CountForRequest;
            }
        }

        public long ServerTime
        {
            get
            {
                return stateManager.GetActiveProject().ServerTime;
            }
        }

        public long SavedTime
        {
            get
            {
                return stateManager.GetActiveProject().SavedTime;
            }
            set
            {
                ProjectEntry activeProject = stateManager.GetActiveProject();
                activeProject.SavedTime = value;
                projectRepository.Update(activeProject);
            }
        }

        public bool TrackingAvailable
        {
            get
            {
                return stateManager.GetActiveProject().TrackingAvailable;
            }
            set
            {
                ProjectEntry activeProject = stateManager.GetActiveProject();
                activeProject.TrackingAvailable = value;
                projectRepository.Update(activeProject);
            }
        }

        /// <summary>
        /// Returns the exclude events held by the state manager rather than parsing
        /// project.ExcludeJson here.
        /// </summary>
        public ExcludeEvents GetExcludeEvents()
        {
            return stateManager.GetExclude();
        }

        public bool IsRealCurrencyPaymentMarked(string orderId)
        {
            ProjectEntry activeProject = stateManager.GetActiveProject();
            // A match needs both the active project's Id and the exact order id. The same order id
            // stored under another project does not count as marked.
            return realCurrencyPaymentMarkRepository.GetAll().Any(x => x.ProjectId == activeProject.Id && x.OrderId == orderId);
        }

        public void MarkRealCurrencyPayment(string orderId)
        {
            // A duplicate order id for the active project throws instead of adding a second mark.
            if (IsRealCurrencyPaymentMarked(orderId))
                throw new System.Exception("Real currency payment with same order id already marked!");

            ProjectEntry activeProject = stateManager.GetActiveProject();
            RealCurrencyPaymentMarkEntry entry = new RealCurrencyPaymentMarkEntry
            {
                ProjectId = activeProject.Id,
                OrderId = orderId
            };
            realCurrencyPaymentMarkRepository.Add(entry);
        }

        public long GetNumberOfCurrencies()
        {
            // A null setting means the project has no stored limit, and the default is used. This
            // is the same value InstantiateDefaultProject stores.
            return stateManager.GetActiveProject().NumberOfCurrencies ?? ConfigurationParameters.DEFAULT_NUMBER_OF_CURRENCIES;
        }

        public long GetUserCardKeyCount()
        {
            // Same null fallback as GetNumberOfCurrencies, using the user-card default.
            return stateManager.GetActiveProject().UserCardKeysCount ?? ConfigurationParameters.DEFAULT_USER_CARD_KEY_COUNT;
        }

        public void UpdateValidator()
        {
            ProjectEntry activeProject = stateManager.GetActiveProject();
            // Copies the nullable value as is. A null therefore reaches the validator as null, not
            // as the default that GetNumberOfCurrencies would return.
            validator.NumberOfCurrencies = activeProject.NumberOfCurrencies;
        }

        /// <summary>
        /// The timeouts are in milliseconds. ServerTime 0 means no server time has been received
        /// yet.
        /// </summary>
        private ProjectEntry InstantiateDefaultProject(string applicationKey)
        {
            // Every field comes from ConfigurationParameters; ApplicationId is the only value
            // supplied by the caller.
            return new ProjectEntry()
            {
                ApplicationId = applicationKey,
                TrackingAvailable = ConfigurationParameters.DEFAULT_TRACKING_AVAILABLE,
                CountForRequest = ConfigurationParameters.DEFAULT_COUNT_EVENTS_FOR_REQUEST,
                SessionTimeout = ConfigurationParameters.DEFAULT_SESSION_TIMEOUT,
                LansaVanIdTimeout = ConfigurationParameters.DEFAULT_LANSAVAN_ID_TIMEOUT,
                AliveTimeout = ConfigurationParameters.DEFAULT_ALIVE_TIMEOUT,
                CurrencyAggregationTimeout = ConfigurationParameters.DEFAULT_CURRENCY_AGGREGATION_TIMEOUT,
                NumberOfCurrencies = ConfigurationParameters.DEFAULT_NUMBER_OF_CURRENCIES,
                UserCardKeysCount = ConfigurationParameters.DEFAULT_USER_CARD_KEY_COUNT,
                EventParamsCount = ConfigurationParameters.DEFAULT_CUSTOM_EVENT_PARAMETERS_MAX_COUNT,
                TimeForRequest = ConfigurationParameters.DEFAULT_REQUEST_TIMEOUT,
                IsUserCounting = ConfigurationParameters.DEFAULT_IS_USER_COUNTING,
                ServerTime = ConfigurationParameters.DEFAULT_SERVER_TIME
            };
        }

        #region Implementation of IReleasable interface

        /// <summary>
        /// Drops the references held by this service. Any later call that uses these fields fails
        /// with a null reference.
        /// </summary>
        public void Release()
        {
            this.stateManager = null;
            this.projectRepository = null;
            this.realCurrencyPaymentMarkRepository = null;
            this.validator = null;
        }

        #endregion
    }
}
