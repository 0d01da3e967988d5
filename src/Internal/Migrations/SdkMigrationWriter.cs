/*
 * Writes migrated device data into the SDK repositories, but only while no project entry exists at
 * all. TryWrite wraps Write, logs any exception at Debug level and returns false; it does not undo
 * entries already added before the failure. Write reuses or creates the device-identifiers entry
 * and adds a project with default configuration and one payment mark per transaction ID. For each
 * user it adds a user entry, tutorial-step marks, user-card parameters and a parameters-info
 * entry, and then points the project at an active user. The Id of each added entry is read right
 * after Add and used as a foreign key.
 */
using System;
using System.Linq;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Parameters;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;

namespace LansaVan.Core.Internal.Migrations
{
    internal sealed class SdkMigrationWriter : ISdkMigrationWriter
    {
        private readonly IRepository<DeviceIdentifiersEntry> deviceIdentifiersRepository;
        private readonly IRepository<ProjectEntry> projectRepository;
        private readonly IRepository<UserEntry> userRepository;
        private readonly IRepository<UserParameterEntry> userParameterRepository;
        private readonly IRepository<UserParametersInfoEntry> userParametersInfoRepository;
        private readonly IRepository<TutorialStepMarkEntry> tutorialStepMarkRepository;
        private readonly IRepository<RealCurrencyPaymentMarkEntry> realCurrencyPaymentMarkRepository;

        public SdkMigrationWriter(IRepository<DeviceIdentifiersEntry> deviceIdentifiersRepository, IRepository<ProjectEntry> projectRepository, IRepository<UserEntry> userRepository, IRepository<UserParameterEntry> userParameterRepository, IRepository<UserParametersInfoEntry> userParametersInfoRepository, IRepository<TutorialStepMarkEntry> tutorialStepMarkRepository, IRepository<RealCurrencyPaymentMarkEntry> realCurrencyPaymentMarkRepository)
        {
            Ensure.ArgumentNotNull(deviceIdentifiersRepository, nameof(deviceIdentifiersRepository));
            Ensure.ArgumentNotNull(projectRepository, nameof(projectRepository));
            Ensure.ArgumentNotNull(userRepository, nameof(userRepository));
            Ensure.ArgumentNotNull(userParameterRepository, nameof(userParameterRepository));
            Ensure.ArgumentNotNull(userParametersInfoRepository, nameof(userParametersInfoRepository));
            Ensure.ArgumentNotNull(tutorialStepMarkRepository, nameof(tutorialStepMarkRepository));
            Ensure.ArgumentNotNull(realCurrencyPaymentMarkRepository, nameof(realCurrencyPaymentMarkRepository));

            this.deviceIdentifiersRepository = deviceIdentifiersRepository;
            this.projectRepository = projectRepository;
            this.userRepository = userRepository;
            this.userParameterRepository = userParameterRepository;
            this.userParametersInfoRepository = userParametersInfoRepository;
            this.tutorialStepMarkRepository = tutorialStepMarkRepository;
            this.realCurrencyPaymentMarkRepository = realCurrencyPaymentMarkRepository;
        }

        /// <summary>
        /// The projectId is only validated: readiness means the project repository is empty,
        /// whichever project is asked about.
        /// </summary>
        public bool IsReadyToWrite(string projectId)
        {
            Ensure.ArgumentNotNullOrEmpty(projectId, nameof(projectId));

            return projectRepository.GetAll().Length == 0;
        }

        public bool TryWrite(string projectId, DeviceMigrationData deviceMigrationData)
        {
            Ensure.ArgumentNotNullOrEmpty(projectId, nameof(projectId));
            Ensure.ArgumentNotNull(deviceMigrationData, nameof(deviceMigrationData));

            try
            {
                Write(projectId, deviceMigrationData);
                return true;
            }
            catch (Exception e)
            {
                Log.Debug(this, e);
                return false;
            }
        }

        private void Write(string projectId, DeviceMigrationData deviceMigrationData)
        {
            // Checked again here because TryWrite can be called without a prior IsReadyToWrite, or
            // after another write has added a project.
            if (!IsReadyToWrite(projectId))
            {
                throw new Exception("Project with same ID already exist!");
            }

            // Only the first stored device-identifiers entry is considered, and it is overwritten
            // with the migrated IDs rather than duplicated.
            var deviceIdentifiersEntry = deviceIdentifiersRepository.GetAll().FirstOrDefault();
            if (deviceIdentifiersEntry == null)
            {
                // Uuid and DeviceIdentifier both take the migrated device ID.
                deviceIdentifiersEntry = new DeviceIdentifiersEntry
                {
                    Uuid = deviceMigrationData.DeviceId,
                    DeviceIdentifier = deviceMigrationData.DeviceId,
                    PreviousDeviceIdentifier = deviceMigrationData.PrevDeviceId,
                };

                deviceIdentifiersRepository.Add(deviceIdentifiersEntry);
            }
            else
            {
                deviceIdentifiersEntry.Uuid = deviceMigrationData.DeviceId;
                deviceIdentifiersEntry.DeviceIdentifier = deviceMigrationData.DeviceId;
                deviceIdentifiersEntry.PreviousDeviceIdentifier = deviceMigrationData.PrevDeviceId;

                deviceIdentifiersRepository.Update(deviceIdentifiersEntry);
            }

            // TrackingAvailable is the inverse of the migrated TrackingDisabled flag; every other
            // setting is a configuration default.
            var projectEntry = new ProjectEntry
            {
                ApplicationId = projectId,
                TrackingAvailable = !deviceMigrationData.TrackingDisabled,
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
            // The project is added before its dependents because their ProjectId comes from
            // projectEntry.Id.
            projectRepository.Add(projectEntry);

            // Each transaction ID yields its own mark entry, so a repeated ID produces repeated
            // marks.
            foreach (var id in deviceMigrationData.TransactionIds)
            {
                var entry = new RealCurrencyPaymentMarkEntry
                {
                    ProjectId = projectEntry.Id,
                    OrderId = id
                };
                realCurrencyPaymentMarkRepository.Add(entry);
            }

            foreach (var userMigrationData in deviceMigrationData.Users)
            {
                // A user is the default only when it is the sole user and its ID equals the device
                // ID; for example, one user "abc" on device "abc" is the default, but not once a
                // second user exists.
                var isDefault = deviceMigrationData.Users.Count == 1 && userMigrationData.UserId == deviceMigrationData.DeviceId;
                // The session, background and foreground times, and all lansavan IDs start at
                // zero.
                var userEntry = new UserEntry
                {
                    ProjectId = projectEntry.Id,
                    IsDefault = isDefault,
                    CrossPlatformId = userMigrationData.UserId,
                    PreviousCrossPlatformId = userMigrationData.PrevUserId,
                    Level = userMigrationData.Level,

                    LastBackground = 0L,
                    LastForeground = 0L,
                    IsLevelResourcesSuspended = false,
                    SessionId = 0,
                    LansavanId = 0,
                    CrossPlatformLansavanId = 0
                };
                userRepository.Add(userEntry);

                foreach (var stepCode in userMigrationData.TutorialSteps)
                {
                    var entry = new TutorialStepMarkEntry
                    {
                        UserId = userEntry.Id,
                        Step = stepCode
                    };
                    tutorialStepMarkRepository.Add(entry);
                }

                // Each card item becomes one parameter entry marked Updated, and the runtime type
                // of its value decides which typed field is set.
                foreach (var item in userMigrationData.UserCard)
                {
                    var entry = new UserParameterEntry
                    {
                        Updated = true,
                        UserId = userEntry.Id,
                        Key = item.Key
                    };

                    switch (item.Value)
                    {
                        case bool value:
                            entry.BoolValue = value;
                            break;
                        // Only an exact boxed long matches, so a boxed int or float matches none
                        // of these cases and falls through to default.
                        case long value:
                            entry.LongValue = value;
                            break;
                        case double value:
                            entry.DoubleValue = value;
                            break;
                        case string value:
                            entry.StringValue = value;
                            break;
                        // An unsupported value is only logged; the entry is still added with just
                        // its key set.
                        default:
                            Log.Debug(this, $"Incorrect user parameter value of user card of user ({userEntry.Id}).\nParameter:{item}");
                            break;
                    }

                    userParameterRepository.Add(entry);
                }

                var userParametersInfoEntry = new UserParametersInfoEntry
                {
                    UserId = userEntry.Id
                };
                userParametersInfoRepository.Add(userParametersInfoEntry);

                // This lookup runs inside the user loop, so the project is updated once per user.
                // The final choice is the user whose CrossPlatformId matches ActiveUserId if that
                // user was added, otherwise the first user returned for the project. With no users
                // the loop never runs and the project gets no active user.
                UserEntry activeUser = null;

                if (!string.IsNullOrEmpty(deviceMigrationData.ActiveUserId))
                {
                    activeUser = userRepository.GetAll().FirstOrDefault(x => x.ProjectId == projectEntry.Id && x.CrossPlatformId == deviceMigrationData.ActiveUserId);
                }
                if (activeUser == null)
                {
                    activeUser = userRepository.GetAll().FirstOrDefault(x => x.ProjectId == projectEntry.Id);
                }
                if (activeUser == null)
                {
                    throw new Exception("Not found any user for activation!");
                }

                projectEntry.ActiveUserId = activeUser.Id;
                projectRepository.Update(projectEntry);
            }
        }
    }
}
