/*
 * Tests of the AB-tests module, driven through CoreModulesMediator. Each test first calls
 * PrepareABTests to set the defaults and callbacks, then calls Initialize. Some tests swap the
 * experiments that StandIn serves inside a using block. A test then waits on the ordered callback
 * log in calls, or on the requests StandIn records. Offers() turns each remoteconfig/offer request
 * into the array of experiment ids it sent as suitable, so asserting on it checks which
 * experiments the core judged to match and how many offer requests it made.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External;
using LansaVan.Core.External.Modules.ABTests;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Tools;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LansaVan.Core.Tests
{
    /// <summary>
    /// Job 17: experiments from the stand-in, an experiment chosen by its conditions, the offer,
    /// and the remote parameters applied and reset.
    /// </summary>
    public class ABTestsTests : CoreTest
    {
        private static IABTestsModule ABTests => CoreModulesMediator.ABTests;

        /// <summary>
        /// Callback log in the order the callbacks fire. Tests assert the whole sequence, e.g.
        /// "receive Success", "prepare", "change Success", so a callback that is missing, extra or
        /// out of order fails.
        /// </summary>
        private readonly List<string> calls = new List<string>();

        /// <summary>
        /// Builds one experiment with two parameters, each with groups A and B. In both parameters,
        /// group A holds the first value and group B the second, so a device's group decides both
        /// values together. isTesting.ToString() gives "True", which is lowered to the JSON literal
        /// true.
        /// </summary>
        private static JObject Experiment(long id, string conditions, bool isTesting = false)
        {
            return JObject.Parse($@"{{
                'id': {id}, 'isTesting': {isTesting.ToString().ToLower()}, 'conditions': {conditions},
                'parameters': [ {{ 'key': 'difficulty', 'values': {{ 'A': 'easy', 'B': 'hard' }} }},
                                {{ 'key': 'reward', 'values': {{ 'A': '100', 'B': '250' }} }} ]
            }}");
        }

        /// <summary>
        /// Defaults and callbacks set before Initialize, as a game sets them.
        /// </summary>
        private void PrepareABTests()
        {
            // reward defaults to a long (50L), matching the long cast used when the remote value
            // is read at 482.
            ABTests.DefaultParams = new Dictionary<string, object> { { "difficulty", "normal" }, { "reward", 50L } };
            ABTests.ToInit = true;
            ABTests.OnRemoteConfigReceive = result => calls.Add($"receive {result}");
            ABTests.OnRemoteConfigPrepare = () => calls.Add("prepare");
            ABTests.OnRemoteConfigChange = (result, error) => calls.Add($"change {result}");
        }

        /// <summary>
        /// One array per offer request, in the order they were recorded. A list count of 2
        /// therefore means the core asked twice, and an empty list means it never asked.
        /// </summary>
        private List<long[]> Offers()
        {
            return StandIn.Requests(AppKey, "v2/remoteconfig/offer")
                .Select(x => x["body"]["suitableExperiments"].Values<long>().ToArray()).ToList();
        }

        [Fact]
        public async Task TheGroupsParametersArriveAndAreAppliedAndReset()
        {
            PrepareABTests();

            await Initialize();
            // WaitFor gets a fresh copy of calls on each poll, so its predicate checks a snapshot
            // rather than the live list.
            await StandIn.WaitFor(() => calls.ToList(), x => x.Contains("change Success"));

            Assert.Equal(new[] { "receive Success", "prepare", "change Success" }, calls);
            Assert.Single(StandIn.Requests(AppKey, "v2/remoteconfig/experiments"));
            // With no UseExperiments, the only offer carries experiment 101 alone.
            Assert.Equal(new[] { 101L }, Offers().Single());
            var remote = ABTests.RemoteParams;
            // The pair must be ("easy", 100) or ("hard", 250). A mixed pair such as ("easy", 250)
            // would mean the two parameters were taken from different groups.
            Assert.Contains(((string)remote["difficulty"], (long)remote["reward"]), new[] { ("easy", 100L), ("hard", 250L) });

            await ABTests.ApplyConfig();
            await CoreModulesMediator.Analytics.CustomEvent("tagged", new Dictionary<string, object>());
            await CoreModulesMediator.Analytics.SendBufferedEvents();
            // Applying the config and then sending an event must leave the received value as it
            // was.
            Assert.Equal(remote["difficulty"], ABTests.RemoteParams["difficulty"]);

            await ABTests.ResetConfig();
            Assert.Empty(ABTests.RemoteParams);
            // ResetConfig clears only the remote values; the defaults set in PrepareABTests stay.
            Assert.Equal("normal", ABTests.DefaultParams["difficulty"]);
        }

        [Fact]
        public async Task AudienceConditionsAreMetAtStartAndEventConditionsByTheirEvent()
        {
            using (StandIn.UseExperiments(
                Experiment(301, "[{ 'code': 'backend', 'level': { '>': 5 } }]"),
                Experiment(302, "[{ 'code': 'ce', 'name': { '==': 'boss' } }]"),
                Experiment(303, "[{ 'code': 'ce', 'name': { '==': 'dragon' } }]")))
            {
                PrepareABTests();
                await Initialize();
                await Answered("v2/remoteconfig/experiments");
                // No offer is made right after the experiments arrive. The test expects 301's
                // level condition not to hold at start, and 302 and 303 each wait for their event.
                Assert.Empty(Offers());

                await CoreModulesMediator.Analytics.CustomEvent("boss", new Dictionary<string, object>());
            }

            var offers = await StandIn.WaitFor(Offers, x => x.Count > 0);
            // Only the "boss" event fired, so a single offer holds 302 and nothing else; 303
            // (dragon) and 301 are absent.
            Assert.Equal(new[] { 302L }, offers.Single());
            await StandIn.WaitFor(() => calls.ToList(), x => x.Contains("change Success"));
        }

        [Fact]
        public async Task EachComparisonIsAppliedToTheEventsField()
        {
            using (StandIn.UseExperiments(
                Experiment(401, "[{ 'code': 'ce', 'parameters': { 'points': { '>': 40 } } }]"),
                Experiment(402, "[{ 'code': 'ce', 'parameters': { 'points': { '<': 40 } } }]"),
                Experiment(403, "[{ 'code': 'ce', 'parameters': { 'points': { '>=': 50 } } }]"),
                Experiment(404, "[{ 'code': 'ce', 'parameters': { 'points': { '<=': 49 } } }]"),
                Experiment(405, "[{ 'code': 'ce', 'parameters': { 'points': { '==': 50 } } }]"),
                Experiment(406, "[{ 'code': 'ce', 'parameters': { 'points': { '!=': 50 } } }]"),
                Experiment(407, "[{ 'code': 'ce', 'parameters': { 'mode': { 'IN': ['hard', 'expert'] } } }]"),
                Experiment(408, "[{ 'code': 'ce', 'parameters': { 'mode': { 'NOT IN': ['hard'] } } }]"),
                Experiment(409, "[{ 'code': 'ce', 'parameters': { 'flag': true } }]"),
                Experiment(410, "[{ 'code': 'ce', 'parameters': { 'points': { '>': 40 } } }, { 'code': 'backend', 'level': { '>': 5 } }]")))
            {
                PrepareABTests();
                await Initialize();
                await Answered("v2/remoteconfig/experiments");

                await CoreModulesMediator.Analytics.CustomEvent("score", new Dictionary<string, object>
                {
                    { "points", 50L }, { "mode", "hard" }, { "flag", true }
                });
            }

            var offers = await StandIn.WaitFor(Offers, x => x.Count > 0);
            // Traced with points 50, mode "hard" and flag true: 401 (50>40), 403 (50>=50), 405
            // (==50), 407 (hard in the list) and 409 (flag) match. 402, 404, 406 and 408 fail. 410
            // also needs the backend level condition, which the test expects to fail. All matches
            // arrive in one offer request.
            Assert.Equal(new[] { 401L, 403L, 405L, 407L, 409L }, offers.Single().OrderBy(x => x));
        }

        [Fact]
        public async Task AVersionConditionComparesTheUsersFirstVersionWithTheRulesVersion()
        {
            using (StandIn.UseExperiments(
                Experiment(311, "[{ 'code': 'backend', 'firstVersion': { '<': '2.0' } }]"),
                Experiment(312, "[{ 'code': 'backend', 'firstVersion': { '>': '2.0' } }]")))
            {
                PrepareABTests();
                // With first version 1.2.3, only 311's rule (below 2.0) holds.
                await Initialize(version: "1.2.3");

                var offers = await StandIn.WaitFor(Offers, x => x.Count > 0);
                Assert.Equal(new[] { 311L }, offers.Single());
            }
        }

        [Fact]
        public async Task EachUserGetsAStateForEachExperimentThatLeavesWithItsExperimentOrUser()
        {
            var expired = Experiment(702, "[{ 'code': 'ce', 'name': { '==': 'never' } }]");
            // The test treats a completionDate of 1 as an experiment that has already ended. Its
            // state must not be kept (checked at 584).
            expired["completionDate"] = 1;
            using (StandIn.UseExperiments(Experiment(701, "[{ 'code': 'backend', 'level': { '>=': 1 } }]"), expired))
            {
                PrepareABTests();
                await Initialize("player-1");
                await StandIn.WaitFor(() => calls.ToList(), x => x.Contains("change Success"));
                await ABTests.ApplyConfig();

                await CoreModulesMediator.Analytics.SetUserId("player-2");
                var offers = await StandIn.WaitFor(Offers, x => x.Count == 2);
                // Changing the user leads to a second offer for 701, one per user.
                Assert.Equal(new[] { 701L, 701L }, offers.Select(x => x.Single()));

                await Deinitialize();
                var received = StandIn.Requests(AppKey, "v2/remoteconfig/experiments").Count;
                await Initialize("player-2");
                await StandIn.WaitFor(() => StandIn.Requests(AppKey, "v2/remoteconfig/experiments"), x => x.Count > received);
                // Fixed pause before the repository is read, since no callback is awaited after
                // the repeat experiments request.
                await Task.Delay(300);
            }

            var states = CoreInjectKernel.Kernel.Get<IRepository<ABTestsExperimentStateEntity>>();
            // One state per user for experiment 701: player-1 and player-2.
            Assert.Equal(2, states.GetAll().Count(x => x.ExperimentId == 701));
            Assert.DoesNotContain(states.GetAll(), x => x.ExperimentId == 702);

            await CoreModulesMediator.Analytics.ReplaceUserId("player-2", "player-1");
            Assert.Equal("player-1", await CoreModulesMediator.Analytics.GetUserId());
            // Replacing player-2 with player-1 leaves a single 701 state, so the replaced user's
            // state goes with it.
            Assert.Single(states.GetAll(), x => x.ExperimentId == 701);
        }

        [Fact]
        public async Task ADecimalRemoteValueIsReadTheSameInEveryCulture()
        {
            var experiment = Experiment(801, "[{ 'code': 'backend', 'level': { '>=': 1 } }]");
            experiment["parameters"] = JArray.Parse("[{ 'key': 'speed', 'values': { 'A': '1.5', 'B': '2.5' } }]");
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            // de-DE writes decimals with a comma. A culture-bound parse of "1.5" would not give
            // 1.5, which is what this test guards against. The previous default is restored in
            // finally so later tests run in their usual culture.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (StandIn.UseExperiments(experiment))
                {
                    PrepareABTests();
                    // A double default for speed, so the remote value is checked as a double at
                    // 613.
                    ABTests.DefaultParams = new Dictionary<string, object> { { "speed", 1.0 } };
                    await Initialize();
                    await StandIn.WaitFor(() => calls.ToList(), x => x.Contains("change Success"));
                }
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }

            Assert.Contains((double)ABTests.RemoteParams["speed"], new[] { 1.5, 2.5 });
        }

        [Fact]
        public async Task ATimerTaskThatLaunchesItselfAgainRunsAgain()
        {
            var timerTask = new CustomTimerTask(0.1);
            var runs = 0;
            // On its first run, Run relaunches the same timer task from inside its own callback. A
            // second run proves a task can reschedule itself while it is executing.
            void Run()
            {
                if (++runs == 1)
                {
                    timerTask.LaunchTask(Run);
                }
            }

            timerTask.LaunchTask(Run);

            Assert.Equal(2, await StandIn.WaitFor(() => runs, x => x == 2));
        }

        [Fact]
        public async Task CacheTestExperimentKeepsATestingExperimentAcrossARestart()
        {
            // The condition waits for an event that is never sent, yet the test expects change
            // Success, because the experiment is marked as testing.
            using (StandIn.UseExperiments(Experiment(501, "[{ 'code': 'ce', 'name': { '==': 'never' } }]", isTesting: true)))
            {
                PrepareABTests();
                await Initialize();
                await StandIn.WaitFor(() => calls.ToList(), x => x.Contains("change Success"));
                var group = ABTests.RemoteParams["difficulty"];
                await ABTests.ApplyConfig();

                await Deinitialize();
                calls.Clear();
                // Called between Deinitialize and the next Initialize, with calls cleared so that
                // only the second start's callbacks are checked.
                ABTests.CacheTestExperiment();
                PrepareABTests();
                await Initialize();

                await StandIn.WaitFor(() => calls.ToList(), x => x.Contains("change Success"));
                Assert.Equal(group, ABTests.RemoteParams["difficulty"]);
                // A single offer request across both starts: after the restart, the cached group
                // is used without asking again.
                Assert.Single(Offers());
            }
        }

        [Fact]
        public async Task TheWaitingTimesEndInFailureWhenNothingComes()
        {
            ABTests.RemoteConfigWaiting = 0.5;
            ABTests.GroupDefinitionWaiting = 0.5;
            PrepareABTests();
            // The waits are shortened to 0.5 and requests go to an address that does not answer,
            // so the run ends with only "receive Failure" and neither prepare nor change is
            // called.
            CoreModulesMediator.Manage.SetTestProxyUrl(StandIn.DeadUrl());
            await Initialize();

            await StandIn.WaitFor(() => calls.ToList(), x => x.Contains("receive Failure"));
            Assert.Equal(new[] { "receive Failure" }, calls);
        }

        [Fact]
        public async Task AnOfferThatDoesNotComeInTimeEndsInFailure()
        {
            using (StandIn.UseExperiments(Experiment(601, "[{ 'code': 'ce', 'name': { '==': 'late' } }]")))
            {
                ABTests.GroupDefinitionWaiting = 0.5;
                PrepareABTests();
                await Initialize();
                await Answered("v2/remoteconfig/experiments");

                // The experiments have already arrived. Only the offer that the "late" event
                // triggers is cut off, so the flow reaches prepare and then ends in "change
                // Failure" with no remote values.
                CoreModulesMediator.Manage.SetTestProxyUrl(StandIn.DeadUrl());
                await CoreModulesMediator.Analytics.CustomEvent("late", new Dictionary<string, object>());
            }

            await StandIn.WaitFor(() => calls.ToList(), x => x.Contains("change Failure"));
            Assert.Equal(new[] { "receive Success", "prepare", "change Failure" }, calls);
            Assert.Empty(ABTests.RemoteParams);
        }
    }
}
