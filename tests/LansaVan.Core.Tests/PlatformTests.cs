/*
 * Checks the storage that the kernel wires in for each app key: the SQLite database file and its
 * schema version, typed rows that survive a deinitialize and initialize cycle, and the import of
 * an older SDK's migration.json on the first start. Each test gets a fresh app key from CoreTest,
 * so it starts with no database. Repositories are fetched from CoreInjectKernel after Initialize.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External;
using LansaVan.Core.External.Dependencies.Database;
using LansaVan.Core.External.Dependencies.Settings;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LansaVan.Core.Tests
{
    /// <summary>
    /// The platform layer as the kernel joins it: the SQLite store per app key and the older SDK's
    /// data.
    /// </summary>
    public class PlatformTests : CoreTest
    {
        [Fact]
        public async Task InitializeCreatesTheAppKeysDatabaseAtSchemaVersion6()
        {
            var settings = CoreInjectKernel.Kernel.Get<IStorageSettings>();
            // The random app key means no database exists yet, so the file checked below was
            // created by Initialize.
            Assert.False(await settings.IsDatabaseExist(AppKey));

            await Initialize();

            Assert.True(File.Exists(Path.Combine(settings.GetDatabaseFolderPath(AppKey), "lansavan.db")));
            // The SDK folder that the analytics module reports is the same per-key folder that
            // holds lansavan.db.
            Assert.Equal(settings.GetDatabaseFolderPath(AppKey), CoreModulesMediator.Analytics.GetSdkFolderPath());
            Assert.Equal(6, CoreInjectKernel.Kernel.Get<IDatabase>().GetSchemaVersion());
        }

        [Fact]
        public async Task RowsAreReadBackWithTheirTypesAfterARestart()
        {
            await Initialize();
            // Initialize has created at least one user, and the parameter rows point to its id;
            // First would throw if there were none.
            var userId = CoreInjectKernel.Kernel.Get<IRepository<UserEntry>>().GetAll().First().Id;
            var parameters = CoreInjectKernel.Kernel.Get<IRepository<UserParameterEntry>>();
            parameters.Add(new UserParameterEntry { UserId = userId, Key = "stored", BoolValue = true, LongValue = 42, DoubleValue = 2.5, StringValue = "text" });
            // Sets only LongValue, so the other three typed columns stay empty.
            parameters.Add(new UserParameterEntry { UserId = userId, Key = "partial", LongValue = 7 });

            // Restarts the core, so the rows below are read by a newly started core.
            await Deinitialize();
            await Initialize();

            var stored = CoreInjectKernel.Kernel.Get<IRepository<UserParameterEntry>>().GetAll();
            var full = stored.Single(x => x.Key == "stored");
            Assert.Equal((true, 42L, 2.5, "text"), (full.BoolValue, full.LongValue, full.DoubleValue, full.StringValue));
            var partial = stored.Single(x => x.Key == "partial");
            // Columns that were never set come back as null, not as false, 0 or an empty string.
            Assert.Equal((null, 7L, null, null), (partial.BoolValue, partial.LongValue, partial.DoubleValue, partial.StringValue));
        }

        [Fact]
        public async Task AnOlderSdksDataIsMigratedOnFirstStart()
        {
            // Written before the first Initialize, with player-2 as the active user, a level for
            // each user, and tutorial steps only for player-2.
            WriteMigrationData(new JObject
            {
                { "DeviceId", "old-device" },
                { "ActiveUserId", "player-2" },
                { "Users", new JArray
                    {
                        new JObject { { "UserId", "player-1" }, { "Level", 3 } },
                        new JObject { { "UserId", "player-2" }, { "Level", 7 }, { "TutorialSteps", new JArray(1, 2) } }
                    }
                }
            });

            // No level is passed, so the level read below can only come from the migrated data.
            await Initialize(level: null);

            Assert.Equal("old-device", await CoreModulesMediator.Analytics.GetDeviceId());
            Assert.Equal("player-2", await CoreModulesMediator.Analytics.GetUserId());
            // The level is 7, player-2's level as the active user, not player-1's 3.
            Assert.Equal(7, await CoreModulesMediator.Analytics.GetCurrentLevel());
            var users = CoreInjectKernel.Kernel.Get<IRepository<UserEntry>>().GetAll();
            // Old user ids are kept in CrossPlatformId, while Id is the core's own key, used below
            // to match tutorial steps.
            Assert.Equal(new[] { "player-1", "player-2" }, users.Select(x => x.CrossPlatformId).OrderBy(x => x));
            var player2 = users.Single(x => x.CrossPlatformId == "player-2").Id;
            var steps = CoreInjectKernel.Kernel.Get<IRepository<TutorialStepMarkEntry>>().GetAll();
            // The migrated steps are stored under player-2's internal id.
            Assert.Equal(new[] { 1L, 2L }, steps.Where(x => x.UserId == player2).Select(x => x.Step).OrderBy(x => x));
        }
    }
}
