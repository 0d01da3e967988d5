/*
 * Tests of the analytics module run through CoreModulesMediator against StandIn's recorded events
 * and requests. Sending is asynchronous, so results are polled with WaitFor, not read at once.
 * Several tests call Deinitialize and then Initialize to check what is stored across a restart, or
 * what queued work still gets delivered. The last two tests exercise TaskQueue and Log directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External;
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.External.Tools.Queue;
using LansaVan.Core.Internal.Domain.Entries.Analytics;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Storages;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LansaVan.Core.Tests
{
    /// <summary>
    /// Jobs 1-4 and 15: initialization, identity and settings, sessions, delivery and
    /// deinitialization, run through CoreModulesMediator against the stand-in.
    /// </summary>
    public class AnalyticsTests : CoreTest
    {
        /// <summary>
        /// Read from the mediator on every use, not kept in a field: after Deinitialize the
        /// mediator returns a new module (asserted at 862).
        /// </summary>
        private static IAnalyticsModule Analytics => CoreModulesMediator.Analytics;

        [Fact]
        public async Task InitializeSendsTheDevicesEventsAndCallsBack()
        {
            long backendId = 0;
            var completed = false;
            // The listener and the completion callback are set before Initialize so that both fire
            // during that start.
            await Analytics.SetIdentifiersListener(id => backendId = id);
            await Analytics.SetInitializationCompleteCallback(() => completed = true);

            await Initialize();

            Assert.NotEqual(0, await StandIn.WaitFor(() => backendId, id => id != 0));
            Assert.True(await StandIn.WaitFor(() => completed, done => done));
            var events = await StandIn.WaitFor(() => StandIn.Events(AppKey), x => x.Count >= 2);
            // The events are compared as a whole, so the expected set is exactly a "di" event
            // followed by an "ss" event.
            Assert.Equal(new[] { "di", "ss" }, events.Select(x => (string)x["code"]));

            await CoreModulesMediator.UserCard.Set("nickname", "Hero");
            await Deinitialize();
            await Initialize();

            var people = await StandIn.WaitFor(() => StandIn.Events(AppKey, "pl"), x => x.Count > 0);
            // The nickname set before the restart is carried by the last "pl" event sent after it.
            Assert.Equal("Hero", (string)people.Last()["parameters"]["nickname"]);
        }

        [Fact]
        public async Task IdentityAndSettingsOutliveARestart()
        {
            await Initialize();
            var deviceId = await Analytics.GetDeviceId();
            await Analytics.SetUserId("player-1");
            await Analytics.ReplaceUserId("player-1", "player-2");
            await Analytics.SetCurrentLevel(5);
            await Analytics.SetApplicationVersion("2.0.1");
            Assert.Equal("2.0.1", await Analytics.GetApplicationVersion());
            var tools = CoreInjectKernel.Kernel.Get<IRepository<SdkToolsEntry>>();
            var stored = tools.GetAll().Single();
            // Removes sdkVersion from the stored entry. After the restart it must be written back
            // with the current SDK version (756).
            stored.RemoveMetadataByKey("sdkVersion");
            tools.Update(stored);

            await Deinitialize();
            // Passes null for level and version, so the level checked at 760 is not given again by
            // this call.
            await Initialize(level: null, version: null);

            var checkedAgain = CoreInjectKernel.Kernel.Get<IRepository<SdkToolsEntry>>().GetAll().Single();
            Assert.Equal(CoreModulesMediator.Manage.SdkVersion, checkedAgain.GetMetadataByKey("sdkVersion"));

            Assert.Equal(deviceId, await Analytics.GetDeviceId());
            Assert.Equal("player-2", await Analytics.GetUserId());
            Assert.Equal(5, await Analytics.GetCurrentLevel());
            Assert.Equal(CoreModulesMediator.Manage.SdkVersion, Analytics.GetSdkVersion());
            Assert.EndsWith(AppKey, Analytics.GetSdkFolderPath());
        }

        [Fact]
        public async Task TrackingOffSendsItsStatusAndPurgesAndTrackingOnStartsAgain()
        {
            await Initialize();
            await Analytics.StopActivity();
            await Analytics.StartActivity();
            await Analytics.Tutorial(1);

            await Analytics.SetTrackingAvailability(false);

            Assert.False(await Analytics.GetTrackingAvailability());
            var status = await StandIn.WaitFor(() => StandIn.Events(AppKey, "ts"), x => x.Count > 0);
            Assert.False((bool)status.Single()["trackingAllowed"]);
            // The tutorial step queued before tracking was turned off is never delivered, and the
            // "ts" event records trackingAllowed false.
            Assert.Empty(StandIn.Events(AppKey, "tr"));

            await Analytics.SetTrackingAvailability(true);
            await Analytics.CustomEvent("back", new Dictionary<string, object>());
            await Analytics.SendBufferedEvents();

            Assert.True(await Analytics.GetTrackingAvailability());
            var events = await StandIn.WaitFor(() => StandIn.Events(AppKey), x => x.Any(e => (string)e["code"] == "ce"));
            // After tracking is on again, the latest "ts" event reports true and new events are
            // sent once more.
            Assert.True((bool)events.Last(x => (string)x["code"] == "ts")["trackingAllowed"]);
        }

        [Fact]
        public async Task StopActivitySendsTheSessionsLengthAndAStartAfterTheTimeoutStartsANewSession()
        {
            using (StandIn.UseConfig(new JObject { { "sessionTimeout", 1000 } }))
            {
                await Initialize();
                await Answered("v2/analytics/config");
                // Both 1100 ms pauses must outlast the configured sessionTimeout of 1000. The
                // engagement length checked at 806 must come out at 1 or more, and the later
                // StartActivity must open a second session.
                await Task.Delay(1100);

                await Analytics.StopActivity();
                await Task.Delay(1100);
                await Analytics.StartActivity();
                await Analytics.SendBufferedEvents();
            }

            var events = await StandIn.WaitFor(() => StandIn.Events(AppKey), x => x.Count(e => (string)e["code"] == "ss") == 2);
            var engagement = events.Single(x => (string)x["code"] == "ue");
            Assert.True((long)engagement["length"] >= 1);
            var sessions = events.Where(x => (string)x["code"] == "ss").Select(x => (long)x["sessionId"]).ToList();
            // Two "ss" events with different session ids show that a new session started, not the
            // old one resumed.
            Assert.Equal(2, sessions.Distinct().Count());
        }

        [Fact]
        public async Task StoredEventsAreSentWhenTheTimerFiresAndWhenTheCountIsReached()
        {
            using (StandIn.UseConfig(new JObject { { "countForRequest", 3 }, { "timeForRequest", 1500 } }))
            {
                await Initialize();
                await Answered("v2/analytics/config");

                await Analytics.CustomEvent("timed", new Dictionary<string, object>());
                // One event is below countForRequest 3, so only the timer sends it.
                await StandIn.WaitFor(() => StandIn.Events(AppKey, "ce"), x => x.Count == 1);

                for (var i = 0; i < 3; i++)
                {
                    await Analytics.CustomEvent("counted", new Dictionary<string, object> { { "i", (long)i } });
                }

                await StandIn.WaitFor(() => StandIn.Events(AppKey, "ce"), x => x.Count == 4);
            }

            var last = StandIn.Requests(AppKey, "v2/analytics/report").Last()["body"]["reports"][0]["packages"][0]["events"];
            // The three counted events reach the count and go out together. The last report's
            // first package holds exactly i = 0, 1, 2, in that order.
            Assert.Equal(new[] { 0L, 1L, 2L }, last.Select(x => (long)x["parameters"]["i"]));
        }

        [Fact]
        public async Task AFailedSendKeepsThePackageForTheNextTry()
        {
            await Initialize();
            await Answered("v2/analytics/config");
            CoreModulesMediator.Manage.SetTestProxyUrl(StandIn.DeadUrl());

            await Analytics.CustomEvent("kept", new Dictionary<string, object>());
            await Analytics.SendBufferedEvents();
            // Gives the failed send time to finish before checking that nothing arrived.
            await Task.Delay(500);
            Assert.Empty(StandIn.Events(AppKey, "ce"));

            CoreModulesMediator.Manage.SetTestProxyUrl(StandIn.Backend.Url);
            await Analytics.SendBufferedEvents();

            var events = await StandIn.WaitFor(() => StandIn.Events(AppKey, "ce"), x => x.Count > 0);
            // Exactly one "kept" event after the address is restored: the package kept from the
            // failed send is delivered, and only once.
            Assert.Equal("kept", (string)events.Single()["name"]);
        }

        [Fact]
        public async Task DeinitializeFinishesQueuedWorkAndALaterUseBuildsAFreshModule()
        {
            await Initialize();
            var first = Analytics;
            // Queued before Deinitialize and expected as a single "tr" event with step 3 after the
            // next start.
            await Analytics.Tutorial(3);

            await Deinitialize();

            Assert.NotSame(first, Analytics);
            await Initialize();
            var events = await StandIn.WaitFor(() => StandIn.Events(AppKey, "tr"), x => x.Count > 0);
            Assert.Equal(3, (long)events.Single()["step"]);
        }

        [Fact]
        public async Task ReleasingAQueueEndsTheWorkStillWaitingInIt()
        {
            var queue = new TaskQueue();
            var started = new TaskCompletionSource<bool>();
            var gate = new TaskCompletionSource<bool>();
            // The first task blocks on gate until released, so the High-priority task is still
            // waiting when Release is called.
            var running = queue.Enqueue(() =>
            {
                started.SetResult(true);
                return gate.Task;
            }, TaskPriority.Normal);
            var waiting = queue.Enqueue(() => Task.FromResult(true), TaskPriority.High);

            await started.Task;
            queue.Release();
            gate.SetResult(true);

            // The task already running when the queue was released still completes with its own
            // result.
            Assert.True(await running);
            // Task.Delay(5000) bounds the wait, so a waiting task that never ends fails the test
            // instead of hanging it. That task must end with false.
            Assert.Same(waiting, await Task.WhenAny(waiting, Task.Delay(5000)));
            Assert.False(waiting.Result);
        }

        [Fact]
        public async Task AnEmptyAppKeyAndASecondInitializeAreRefused()
        {
            var errors = new List<string>();
            // Collects logged messages so the refusals can be matched by text. It is reset in
            // finally so later tests are not fed into this list.
            Log.LogMessageEventHandler = (level, sender, message) => errors.Add(message);
            try
            {
                await Analytics.Initialize("", External.Modules.Logging.ELogLevel.Error, 1, null, null, true);
                Assert.Contains(errors, x => x.Contains("The application key argument value"));
                // The refused start leaves no device id.
                Assert.Empty(await Analytics.GetDeviceId());

                await Initialize();
                await Initialize();
                // The second of two back-to-back starts is refused with its own log message.
                Assert.Contains(errors, x => x.Contains("The SDK is already initialized"));
            }
            finally
            {
                Log.LogMessageEventHandler = null;
            }
        }
    }
}
